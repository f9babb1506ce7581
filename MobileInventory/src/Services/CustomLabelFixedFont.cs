using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Label whose font size does not follow the system's font scale.
    /// </summary>
    public class CustomLabelFixedFont : Label
    {
    }
}
