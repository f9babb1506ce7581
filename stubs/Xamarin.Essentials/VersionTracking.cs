// Stand-in for Xamarin.Essentials.VersionTracking and AppInfo: the version is the app assembly's.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static void Track() { }

        public static string CurrentVersion => AppInfo.VersionString;
    }

    public static class AppInfo
    {
        public static string PackageName => "com.mobileinventory";

        public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new System.Version(1, 0)).ToString(3);
    }
}
