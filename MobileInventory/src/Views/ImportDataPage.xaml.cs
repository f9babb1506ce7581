/*
 * Lets the user pick a configuration and a CSV or Excel file, then import it through
 * ImportDataViewModel. The constructor subscribes to messages from the view model and from the
 * configuration picker's view model. Their handlers show errors, confirm the import, offer a
 * purchase when the item limit is hit, and leave the page. CleanUp removes all six subscriptions
 * and runs on every exit path this page handles. The _cantRefresh flag tells OnAppearing to keep
 * its current state once, after the configuration picker or file picker was opened.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportDataPage : ContentPage
    {
        public ImportDataPage()
        {
            // Set before InitializeComponent, so the bindings the XAML creates are attached to
            // this view model.
            BindingContext = new ImportDataViewModel();
            InitializeComponent();
            // Each subscription is registered for this page instance and stays active until
            // CleanUp removes it.
            MessagingCenter.Subscribe<ImportDataViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
            // The picked configuration is written into the view model, and the picker page is
            // popped only when a page sits above the root.
            MessagingCenter.Subscribe<ImportExportConfigurationsSelectViewModel, ConfigurationDisplay>(this, "ConfigurationSelected", async (obj, selectedConfiguration) =>
            {
                (BindingContext as ImportDataViewModel).SelectedConfiguration = selectedConfiguration;
                if (Navigation.NavigationStack.Count > 1)
                {
                    await Navigation.PopAsync();
                }
            });
            MessagingCenter.Subscribe<ImportDataViewModel>(this, "ImportAlert", async (obj) =>
            {
                // When the delete-items-on-import preference is on, a second line of warning is
                // added to the confirmation text.
                string alertText = PreferencesHelpers.GetDeleteItemsOnImport() ? AppResources.ImportAlert + Environment.NewLine + AppResources.ImportAlertItemsDelete : AppResources.ImportAlert;
                var result = await DisplayAlert(AppResources.Import, alertText, AppResources.Yes, AppResources.No);
                // Import runs only when the user taps Yes; No leaves the loaded file as it is.
                if (result)
                {
                    (BindingContext as ImportDataViewModel).Import();
                }
            });
            MessagingCenter.Subscribe<ImportDataViewModel>(this, "ImportItemsLimitReached", (obj) =>
            {
                // The alert and the possible navigation are dispatched to the main thread, where
                // UI calls have to run.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var buyVersionResult = await DisplayAlert(AppResources.LimitedAccess, String.Format(AppResources.ImportItemsLimitReachedText, App.ItemsLimit.ToString()), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper());
                    if (buyVersionResult)
                    {
                        var page = new PurchaseOptionsPage();
                        await Navigation.PushAsync(page);
                    }
                });
            });
            // Subscriptions are removed before popping, so this page no longer reacts to later
            // messages.
            MessagingCenter.Subscribe<ImportDataViewModel>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
                Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<ImportDataViewModel>(this, "CloseImportOnSuccess", async (obj) =>
            {
                CleanUp();
                // After switching to the items route, the page at index 1 is removed repeatedly
                // until only the root remains. For example, a stack of three pages takes two
                // removals.
                await Shell.Current.GoToAsync("//items");
                if (Navigation.NavigationStack.Count > 0)
                {
                    var itemsCount = 1;
                    while (Navigation.NavigationStack.Count > 1)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[itemsCount]);
                    }
                }
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ImportDataViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ImportExportConfigurationsSelectViewModel, ConfigurationDisplay>(this, "ConfigurationSelected");
            MessagingCenter.Unsubscribe<ImportDataViewModel>(this, "ImportAlert");
            MessagingCenter.Unsubscribe<ImportDataViewModel>(this, "ImportItemsLimitReached");
            MessagingCenter.Unsubscribe<ImportDataViewModel>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<ImportDataViewModel>(this, "CloseImportOnSuccess");
        }

        /// <summary>
        /// The flag is set after the picker is pushed, so the next OnAppearing keeps the chosen
        /// configuration and the loaded file instead of resetting them.
        /// </summary>
        private async void SelectConfigurationSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ImportExportConfigurationSelectPage((BindingContext as ImportDataViewModel).SelectedConfiguration, true));
            _cantRefresh = true;
        }

        /// <summary>
        /// One-shot flag that OnAppearing reads and clears.
        /// </summary>
        private bool _cantRefresh = false;

        private async void BrowseSfButton_Clicked(object sender, EventArgs e)
        {
            // Set before the picker opens, so the next OnAppearing skips its reset once.
            _cantRefresh = true;
            try
            {
                var result = await FilePicker.PickAsync();
                if (result != null)
                {
                    var isCsv = (BindingContext as ImportDataViewModel).SelectedConfiguration.Provider == ImportExportConfigurationProvider.Csv;
                    // A Csv provider accepts names ending in csv; any other provider accepts xlsx
                    // or xls. The comparison ignores case.
                    if ((isCsv && result.FileName.EndsWith("csv", StringComparison.OrdinalIgnoreCase)) ||
                        (!isCsv && result.FileName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase) || (!isCsv && result.FileName.EndsWith("xls", StringComparison.OrdinalIgnoreCase))))
                    {
                        // The whole file is copied into memory, and its bytes and file name are
                        // handed to the view model.
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            (await result.OpenReadAsync()).CopyTo(memoryStream);
                            byte[] bytesArray = memoryStream.ToArray();
                            (BindingContext as ImportDataViewModel).LoadedExcel = bytesArray;
                            (BindingContext as ImportDataViewModel).LoadedExcelPath = result.FileName;
                            loadedFilePath.Text = result.FileName;
                            loadedFilePath.IsVisible = true;
                            loadedFileLabel.IsVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Error, AppResources.UnsupportedFileType, AppResources.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is consumed here, so only one appearance is skipped.
            if (_cantRefresh)
            {
                _cantRefresh = false;
                return;
            }
            (BindingContext as ImportDataViewModel).LoadDefaultConfiguration();
            loadedFileLabel.IsVisible = false;
            loadedFilePath.IsVisible = false;
            loadedFilePath.Text = null;
            (BindingContext as ImportDataViewModel).LoadedExcel = null;
            (BindingContext as ImportDataViewModel).LoadedExcelPath = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button also removes the subscriptions before the usual back
            // handling runs.
            CleanUp();
            return base.OnBackButtonPressed();
        }
    }
}
