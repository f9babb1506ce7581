/*
 * Declares checking and requesting storage permission, each resolving to a PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MobileInventory.Services
{
    public interface IStoragePermissions
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();
    }
}
