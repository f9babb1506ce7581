/*
 * Declares one parameterless call, CloseApp, with no return value.
 */
namespace MobileInventory.Services
{
    public interface ICloseApp
    {
        void CloseApp();
    }
}
