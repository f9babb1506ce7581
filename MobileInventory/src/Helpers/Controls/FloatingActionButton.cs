using Xamarin.Forms;

namespace MobileInventory.Helpers.Controls
{
    /// <summary>
    /// Round button floating above a page's list, showing an icon.
    /// </summary>
    public class FloatingActionButton : Button
    {
    }
}
