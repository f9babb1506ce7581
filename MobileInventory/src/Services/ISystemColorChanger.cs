/*
 * Declares one call that sets the status bar to a given Color.
 */
using Xamarin.Forms;

namespace MobileInventory.Services
{
    public interface ISystemColorChanger
    {
        void ChangeStatusBarColor(Color color);
    }
}
