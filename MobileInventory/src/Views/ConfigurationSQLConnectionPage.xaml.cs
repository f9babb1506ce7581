using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationSQLConnectionPage : ContentPage
    {
        /// <summary>
        /// Kept so the query page receives the same configuration object the view model edits.
        /// </summary>
        Models.Configuration _configuration;

        public ConfigurationSQLConnectionPage(Models.Configuration configuration)
        {
            _configuration = configuration;
            BindingContext = new ConfigurationSQLConnectionViewModel(configuration);

            // Begin initialization of page
            InitializeComponent();

            // Go to next field when pressing done
            serverEntry.Completed += (s, e) => databaseEntry.Focus();
            databaseEntry.Completed += (s, e) => usernameEntry.Focus();
            usernameEntry.Completed += (s, e) => passwordEntry.Focus();

            // Messaging subscriptions
            MessagingCenter.Subscribe<ConfigurationSQLConnectionViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await this.DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
            MessagingCenter.Subscribe<ConfigurationSQLConnectionViewModel>(this, "GotoSqlQuery", async (obj) =>
            {
                await Navigation.PushAsync(new Views.ConfigurationSQLQueryPage(_configuration));
            });
            // Later pages in the flow send this when they unwind, so this page releases its
            // subscriptions even though its own back or cancel handlers never run.
            MessagingCenter.Subscribe<Views.ConfigurationMappingsPage>(this, "CleanUpSqlConnection", (obj) =>
            {
                // Perform cleanup
                CleanUp();
            });
            MessagingCenter.Subscribe<Views.ConfigurationSQLQueryPage>(this, "CleanUpSqlConnection", (obj) =>
            {
                // Perform cleanup
                CleanUp();
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ConfigurationSQLConnectionViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ConfigurationSQLConnectionViewModel>(this, "GotoSqlQuery");
            MessagingCenter.Unsubscribe<Views.ConfigurationMappingsPage>(this, "CleanUpSqlConnection");
            MessagingCenter.Unsubscribe<Views.ConfigurationSQLQueryPage>(this, "CleanUpSqlConnection");
        }

        /// <summary>
        /// Returns true while busy; otherwise returns the base result, so the platform default runs
        /// unless the base handled it. base.OnBackButtonPressed is called only after the
        /// subscriptions are removed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Prevent multiple attempts at once
            if ((this.BindingContext as ConfigurationSQLConnectionViewModel).IsBusy)
            {
                return true;
            }

            (this.BindingContext as ConfigurationSQLConnectionViewModel).IsBusy = true;

            // Perform cleanup
            CleanUp();

            bool handled = base.OnBackButtonPressed();

            (this.BindingContext as ConfigurationSQLConnectionViewModel).IsBusy = false;

            return handled;
        }

        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Prevent multiple attempts at once
            if (((ConfigurationSQLConnectionViewModel)this.BindingContext).IsBusy)
            {
                return;
            }

            // Create message to notify user of action (cancel configuration edit or cancel configuration add)
            string message = ((ConfigurationSQLConnectionViewModel)this.BindingContext).IsEdit ? AppResources.CancelEditConfiguration : AppResources.CancelAddConfiguration;

            if (await this.DisplayAlert(AppResources.Cancel, message, AppResources.Yes, AppResources.No))
            {
                // Cancel Adding Notifying Views to Cleanup
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");

                // Perform cleanup
                CleanUp();

                // Determine position of nearest page of either ImportExportConfigurationsPage or ImportExportConfigurationSelectPage
                int indexValue = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is Views.ImportExportConfigurationsPage).FirstOrDefault());

                // Try searching for ImportExportConfigurationSelectPage if no ImportExportConfigurationsPage is found
                if (indexValue < 1)
                {
                    indexValue = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is Views.ImportExportConfigurationSelectPage).FirstOrDefault());
                }

                // Remove extra pages if necessary
                if (Navigation.NavigationStack.Count >= 2 && indexValue > 0 && indexValue < (Navigation.NavigationStack.Count - 2))
                {
                    // Counts downward so the indexes of pages still to be removed stay valid after
                    // each RemovePage.
                    for (int index = Navigation.NavigationStack.Count - 2; index > indexValue; index--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[index]);
                    }
                }

                // Pop back to the found page
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Cleans up before popping because a popped page stays subscribed to MessagingCenter
        /// otherwise, and a later visit would register duplicate handlers.
        /// </summary>
        async void PreviousSfButton_Clicked(object sender, EventArgs e)
        {
            // Perform cleanup
            CleanUp();

            // Go back to previous page
            await Navigation.PopAsync();
        }
    }
}
