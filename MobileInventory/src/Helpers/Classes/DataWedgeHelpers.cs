using MobileInventory.Services;
using Xamarin.Forms;

namespace MobileInventory.Helpers.Classes
{
    /// <summary>
    /// Suspends and resumes the Zebra DataWedge scanner, the way the settings say
    /// (UseSuspendResumeForDataWedge), and keeps the DataWedge version the device reported.
    /// </summary>
    public static class DataWedgeHelpers
    {
        public static decimal DataWedgeVersion { get; set; }

        public static void SuspendScanner()
        {
            DependencyService.Get<IDataWedgeScanner>()?.SuspendScanner(PreferencesHelpers.GetUseSuspendResumeForDataWedge());
        }

        public static void ResumeScanner()
        {
            DependencyService.Get<IDataWedgeScanner>()?.ResumeScanner(PreferencesHelpers.GetUseSuspendResumeForDataWedge());
        }
    }
}
