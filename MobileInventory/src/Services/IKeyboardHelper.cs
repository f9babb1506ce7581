/*
 * Defines two soft input modes and an interface to hide the keyboard and switch modes.
 */
namespace MobileInventory.Services
{
    public enum SoftInputMode
    {
        Resize,
        Pan
    }

    public interface IKeyboardHelper
    {
        void HideKeyboard();

        void SetSoftInputMode(SoftInputMode softInputMode);
    }
}
