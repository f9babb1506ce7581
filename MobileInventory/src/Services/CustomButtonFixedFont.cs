using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Button whose font size does not follow the system's font scale.
    /// </summary>
    public class CustomButtonFixedFont : Button
    {
    }
}
