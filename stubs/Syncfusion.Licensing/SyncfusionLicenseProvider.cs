// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider: it takes the licence text and grants nothing.
namespace Syncfusion.Licensing
{
    public class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
