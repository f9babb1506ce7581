/*
 * A Xamarin.Forms page for choosing a table and editing the SQL query of a configuration, talking
 * to its view model and child pages through MessagingCenter. The constructor subscribes to error
 * alerts, table choices from the modal picker, the column list that opens the mappings page, and a
 * clean-up request from that page. CleanUp drops those subscriptions and runs before every exit
 * path: back, previous and confirmed cancel. Cancel also trims the navigation stack back toward a
 * configurations page.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationSQLQueryPage : ContentPage
    {
        /// <summary>
        /// Kept so the table picker and mappings page are opened with the same configuration.
        /// </summary>
        private Configuration _configuration;
        public ConfigurationSQLQueryPage(Configuration configuration)
        {
            _configuration = configuration;

            // The handlers below cast BindingContext back to this view model type, so it must not
            // be replaced.
            BindingContext = new ConfigurationSQLQueryViewModel(configuration);

            InitializeComponent();

            MessagingCenter.Subscribe<ConfigurationSQLQueryViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
                return;
            });
            // Applies the picked table to the view model, then closes the picker.
            MessagingCenter.Subscribe<SqlTableSelectViewModel, SqlTableDisplay>(this, "TableSelected", async (obj, selectedTable) =>
            {
                (BindingContext as ConfigurationSQLQueryViewModel).SelectedTable = selectedTable;

                (BindingContext as ConfigurationSQLQueryViewModel).IsVisibleTableLabel = selectedTable.Name != AppResources.Table;

                // Guarded so the pop runs only while a modal page is open.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
                return;
            });
            MessagingCenter.Subscribe<ConfigurationSQLQueryViewModel, System.Collections.Generic.List<string>>(this, "GoToMappings", async (obj, columns) =>
            {
                await Navigation.PushAsync(new ConfigurationMappingsPage(_configuration, columns));
            });
            // Sent by the mappings page so this page stops receiving messages.
            MessagingCenter.Subscribe<ConfigurationMappingsPage>(this, "CleanUpSqlQuery", (obj) =>
            {
                CleanUp();
            });
        }
        private void CleanUp()
        {
            // Unsubscribe from messages
            MessagingCenter.Unsubscribe<ConfigurationSQLQueryViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<SqlTableSelectViewModel, SqlTableDisplay>(this, "TableSelected");
            MessagingCenter.Unsubscribe<ConfigurationSQLQueryViewModel, System.Collections.Generic.List<string>>(this, "GoToMappings");
            MessagingCenter.Unsubscribe<ConfigurationMappingsPage>(this, "CleanUpSqlQuery");
        }
        // Android back in-built button tap, need to unSubscribe MessagingCenter before stack iteration
        protected override bool OnBackButtonPressed()
        {
            // Subscriptions are removed before the base handles the back navigation.
            CleanUp();
            return base.OnBackButtonPressed();
        }
        private async void SelectTableSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new SqlTableSelectPage(_configuration, (BindingContext as ConfigurationSQLQueryViewModel).SelectedTable));
        }
        private void ClearQuerySfButton_Clicked(object sender, EventArgs e)
        {
            queryEditor.Focus();
            (base.BindingContext as ConfigurationSQLQueryViewModel).Query = null;
        }

        private async void PreviousSfButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            await Navigation.PopAsync();
        }
        private async void CancelConfigurationSqlQueryButton_Clicked(object sender, EventArgs e)
        {
            var message = (BindingContext as ConfigurationSQLQueryViewModel).IsEdit ? AppResources.CancelEditConfiguration : AppResources.CancelAddConfiguration;
            if (await DisplayAlert(AppResources.Cancel, message, AppResources.Yes, AppResources.No))
            {
                // Clean-up
                MessagingCenter.Send(this, "CleanUpConfigurationAdd");
                MessagingCenter.Send(this, "CleanUpSqlConnection");

                CleanUp();

                var stack = Navigation.NavigationStack.ToList();

                var pageConfigurationIndex = stack.IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());
                // IndexOf gives -1 when the page is absent, so below 1 means missing or at the
                // root; the select page is then tried instead.
                if (pageConfigurationIndex < 1)
                {
                    pageConfigurationIndex = stack.IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                }

                // Example: stack [Root, Configurations, A, B, This] has Count 5 and index 1; since
                // 1 < 3 the loop runs i = 3, 2, removing B then A, and the pop below lands on
                // Configurations. Removing from the top down keeps the lower indices valid.
                if (Navigation.NavigationStack.Count >= 2 && pageConfigurationIndex > 0 && pageConfigurationIndex < Navigation.NavigationStack.Count - 2)
                {
                    // Exclude current page and the configurations page
                    for (int i = Navigation.NavigationStack.Count - 2; i > pageConfigurationIndex; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }

                // Pops this page, which is always the last one left above the target.
                await Navigation.PopAsync();
            }
        }
    }
}
