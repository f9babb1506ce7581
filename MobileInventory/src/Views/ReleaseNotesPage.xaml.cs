/*
 * Loads release notes from text resources embedded in this assembly and shows them on the page.
 * The resource name depends on two things: the language the localization service reports, and the
 * platform the app runs on. The whole resource is read into one string before it is assigned to
 * the label.
 */
using System.Reflection;
using MobileInventory.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseNotesPage : ContentPage
    {
        public ReleaseNotesPage()
        {
            InitializeComponent();

            // The release-note texts are embedded in the assembly that defines this page.
            var assembly = typeof(ReleaseNotesPage).GetTypeInfo().Assembly;

            string resource = "";
            // A two-letter language code of "hr" picks the Hr-suffixed files, and any other
            // language gets the default ones.
            if (DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName == "hr")
            {
                resource = Device.RuntimePlatform == "Android" ? "MobileInventory.Texts.ReleaseNotesHrAndroid.txt" :
                    Device.RuntimePlatform == "iOS" ? "MobileInventory.Texts.ReleaseNotesHrIOS.txt" : "";
            } else
            {
                resource = Device.RuntimePlatform == "Android" ? "MobileInventory.Texts.ReleaseNotesAndroid.txt" :
                    Device.RuntimePlatform == "iOS" ? "MobileInventory.Texts.ReleaseNotesIOS.txt" : "";
            }
            
            var stream = assembly.GetManifestResourceStream(resource);

            var text = "";
            // Disposing the reader also closes the resource stream once the full text is read.
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            releaseNotesLabel.Text = text;
        }
    }
}
