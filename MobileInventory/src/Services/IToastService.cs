/*
 * Declares one call that shows a message as a toast.
 */
namespace MobileInventory.Services
{
    public interface IToastService
    {
        void ShowToast(string message);
    }
}
