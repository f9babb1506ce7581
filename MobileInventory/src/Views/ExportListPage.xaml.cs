/*
 * Runs the export screen for the lists whose ids are passed in, with an ExportListViewModel as
 * binding context. The view model, the configuration selection view model and the toast service
 * talk to the page through MessagingCenter messages. The page answers by showing alerts, applying
 * a chosen configuration, confirming a re-export, or leaving the screen. CleanUp removes the five
 * subscriptions when the page exits through CleanUpOnExit or the back button. A flag stops
 * OnAppearing from reloading the default configuration when the user returns from the selection
 * page.
 */
using MobileInventory.ViewModels;
using MobileInventory.ViewModels.BaseViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    /// <summary>
    /// Export list page view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportListPage : ContentPage
    {
        /// <summary>
        /// Set after the configuration selection page is pushed. The next OnAppearing, which runs
        /// when that page closes, then keeps the user's choice instead of loading the default, and
        /// clears the flag again.
        /// </summary>
        private bool _cantRefresh;

        public ExportListPage(List<int> listIds)
        {
            // Every handler below casts BindingContext back to ExportListViewModel, so the context
            // must stay of that type.
            BindingContext = new ExportListViewModel(listIds);
            InitializeComponent();

            MessagingCenter.Subscribe<ExportListViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
            });

            // The configuration label shows only when the chosen entry has a ConfigurationId. The
            // pop runs only when more than one page is on the stack, so the root page is never
            // popped.
            MessagingCenter.Subscribe<ImportExportConfigurationsSelectViewModel, ConfigurationDisplay>(this, "ConfigurationSelected", async (obj, selectedConfiguration) =>
            {
                (BindingContext as ExportListViewModel).SelectedConfiguration = selectedConfiguration;
                (BindingContext as ExportListViewModel).IsVisibleConfigurationLabel = selectedConfiguration.ConfigurationId != null ? true : false;
                if (Navigation.NavigationStack.Count > 1)
                    await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<ExportListViewModel, int>(this, "ListAlreadyExported", async (obj, exportedCount) =>
            {
                // An exportedCount of exactly 1 uses the single-list texts; any other value, zero
                // included, uses the plural texts.
                if (exportedCount == 1)
                {
                    var result = await DisplayAlert(MobileInventory.Resources.AppResources.ListAlreadyExported, MobileInventory.Resources.AppResources.ListAlreadyExportedText
                        , MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No);

                    // Declining clears IsBusy and IsViewLocked so the page becomes usable again;
                    // accepting hands the work to ExportOrUpdate.
                    if (result)
                        (BindingContext as ExportListViewModel).ExportOrUpdate();
                    else
                    {
                        (BindingContext as ExportListViewModel).IsBusy = false;
                        (BindingContext as ExportListViewModel).IsViewLocked = false;
                    }
                }
                else
                {
                    var result = await DisplayAlert(MobileInventory.Resources.AppResources.ListsAlreadyExported, MobileInventory.Resources.AppResources.ListsAlreadyExportedText
                        , MobileInventory.Resources.AppResources.Yes, MobileInventory.Resources.AppResources.No);

                    if (result)
                        (BindingContext as ExportListViewModel).ExportOrUpdate();
                    else
                    {
                        (BindingContext as ExportListViewModel).IsBusy = false;
                        (BindingContext as ExportListViewModel).IsViewLocked = false;
                    }
                }
            });

            // The subscriptions are removed before the pop, so this page stops reacting to
            // messages once it has left the stack.
            MessagingCenter.Subscribe<ExportListViewModel>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
                Navigation.PopAsync();
            });

            // Clears IsToastShowing when the toast service reports that a toast was dismissed.
            MessagingCenter.Subscribe<Services.IToastService>(this, "ToastDismissedIos", (obj) => {
                (BindingContext as ExportListViewModel).IsToastShowing = false;
            });

        }

        /// <summary>
        /// Each Unsubscribe must use the same sender type, argument type and message name as its
        /// Subscribe call; otherwise that subscription stays.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ExportListViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ImportExportConfigurationsSelectViewModel, ConfigurationDisplay>(this, "ConfigurationSelected");
            MessagingCenter.Unsubscribe<ExportListViewModel, int>(this, "ListAlreadyExported");
            MessagingCenter.Unsubscribe<ExportListViewModel>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<Services.IToastService>(this, "ToastDismissedIos");
        }

        private async void SelectExportConfigurationSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Passes the current selection so the picker can start from it; the flag is set once
            // the push has finished.
            await Navigation.PushAsync(new ImportExportConfigurationSelectPage((BindingContext as ExportListViewModel).SelectedConfiguration, false));
            _cantRefresh = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Example: after returning from the picker the flag is true, so it is reset and the
            // method returns; the next appearance loads the default again.
            if (_cantRefresh)
            {
                _cantRefresh = false;
                return;
            }
            (BindingContext as ExportListViewModel).LoadDefaultConfiguration();
        }
        protected override bool OnBackButtonPressed()
        {
            // Unsubscribes before the default back handling removes the page.
            CleanUp();
            return base.OnBackButtonPressed();
        }
    }
}
