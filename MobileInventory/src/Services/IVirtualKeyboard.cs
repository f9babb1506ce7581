/*
 * Declares two calls to show and hide the on-screen keyboard.
 */
namespace MobileInventory.Services 
{
    public interface IVirtualKeyboard
    {
        void ShowKeyboard();
        void HideKeyboard();
    }
}
