/*
 * Handles the wizard step that collects the URL for a JSON configuration. For an existing
 * configuration (nonzero id) the URL box is prefilled from its data. Next stores a new
 * ConfigurationJson with the entered URL on the shared configuration and opens the mappings page.
 * Cancel asks first, then sends a clean-up message and unwinds the stack to an import/export page.
 */
using System;
using System.Linq;
using MobileInventory.Models;
using MobileInventory.Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigurationJsonDetailPage : ContentPage
	{
		private Models.Configuration _configuration;
		public ConfigurationJsonDetailPage(Models.Configuration configuration)
		{
			_configuration = configuration;
            InitializeComponent();

            if(configuration.ConfigurationId != 0)
            {
                // For an existing configuration, the specific data must be a ConfigurationJson, or
                // this cast throws.
                var configurationJson = (ConfigurationJson)configuration.ConfigurationSpecific;

                urlEntry.Text = configurationJson.Url;
            }
		}

        async void CancelButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var cancelMessage = _configuration.ConfigurationId != 0 ? AppResources.CancelEditConfiguration : AppResources.CancelAddConfiguration;

            if (await DisplayAlert(AppResources.Cancel, cancelMessage, AppResources.Yes, AppResources.No))
            {
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");

                // If no page matches, FirstOrDefault yields null and IndexOf returns -1, so the
                // select page is tried next.
                var lastInstanceOfImport_ExportConfigurationsPage = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());

                if (lastInstanceOfImport_ExportConfigurationsPage < 1)
                {
                    lastInstanceOfImport_ExportConfigurationsPage = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                }

                // Removes the pages between the found page and the one below this page. For
                // example, stack [Root, ImportExport, A, B, this] with index 1 removes B, then A,
                // so the pop lands on ImportExport.
                if (Navigation.NavigationStack.Count >= 2 && lastInstanceOfImport_ExportConfigurationsPage > 0 && lastInstanceOfImport_ExportConfigurationsPage < Navigation.NavigationStack.Count - 2)
                {
                    for (int i = Navigation.NavigationStack.Count - 2; i > lastInstanceOfImport_ExportConfigurationsPage; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }

                await Navigation.PopAsync();
            }
        }

        async void NextSfButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var Configuration = new ConfigurationJson()
            {
                Url = urlEntry.Text
            };

            // Replaces any earlier specific data, also when editing.
            _configuration.ConfigurationSpecific = Configuration;

            await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, null));
        }

        async void PreviousSfButton_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
