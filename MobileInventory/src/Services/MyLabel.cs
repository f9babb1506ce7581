using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Label of a custom field built in code.
    /// </summary>
    public class MyLabel : Label
    {
    }
}
