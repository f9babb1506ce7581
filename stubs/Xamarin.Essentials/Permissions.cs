// Stand-in for Xamarin.Essentials.Permissions: the phone that stubs/Device plays has granted each permission the app asks for.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class Camera : BasePermission { }

        public class Flashlight : BasePermission { }

        public class StorageRead : BasePermission { }

        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// No prompt is shown here; the real RequestAsync asks the user.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }
}
