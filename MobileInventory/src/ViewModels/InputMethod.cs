/*
 * Tells whether input comes from the keyboard or a scanner.
 */
namespace MobileInventory.ViewModels
{
    public enum InputMethod
    {
        Keyboard,
        Scanner
    }
}
