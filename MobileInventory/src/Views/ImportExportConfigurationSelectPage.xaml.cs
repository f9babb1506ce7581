/*
 * Shows a list of import/export configurations through ImportExportConfigurationsSelectViewModel
 * and lets the user search it or go on to add a new configuration. The view model and
 * ConfigurationMappingsViewModel drive the page through MessagingCenter messages, which the
 * constructor subscribes to. CleanUp removes all four subscriptions and is run on every exit path
 * the page handles: back button, hardware back, the CleanUpOnExit message, or removal from the
 * stack after a save. The search handlers slide a search frame in and out and swap the list's
 * empty view while searching.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.ViewModels;
using MobileInventory.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportConfigurationSelectPage : ContentPage
    {
        /// <summary>
        /// True only when isImportSelect was passed as false; it is handed to the add page.
        /// </summary>
        private bool _isFromExport;
        object emptyView;

        public ImportExportConfigurationSelectPage(ConfigurationDisplay currentSelection, bool? isImportSelect = null)
        {
            // Trace: null gives false through !HasValue, true gives false through
            // GetValueOrDefault, and only false reaches the final true.
            _isFromExport = isImportSelect.GetValueOrDefault() || !isImportSelect.HasValue ? false : true;
            BindingContext = new ImportExportConfigurationsSelectViewModel(currentSelection, isImportSelect);
            InitializeComponent();

            /* Messaging Statements */
            MessagingCenter.Subscribe<ImportExportConfigurationsSelectViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
           
            MessagingCenter.Subscribe<ImportExportConfigurationsSelectViewModel>(this, "GoToImportExportConfigurationAddPage", async (obj) =>
            {
                await Navigation.PushAsync(new ImportExportConfigurationAddPage(_isFromExport, null));
                (BindingContext as ImportExportConfigurationsSelectViewModel).IsBusy = false; // This is a fix for a bug that happens intermitently where the view that was being navigated away from doesn't unload completely and leaves a gray overlay and the inability to interact with the screen the user is being taken to.
            });

            // After a save, this reloads the list and unwinds the stack back to the configurations
            // page, or to this page when that page is missing or at the root.
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel>(this, "SaveImportExportConfiguration", async (obj) =>
            {
                (BindingContext as ImportExportConfigurationsSelectViewModel).LoadImportExportConfigurations();

                int addConfigurationPageIndex = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());

                // IndexOf returns -1 when FirstOrDefault finds no page, and 0 means the root, so
                // both cases fall back to this page's position.
                if (addConfigurationPageIndex < 1)
                {
                    addConfigurationPageIndex = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());
                }

                // Pages are removed only when at least one sits between the target index and the
                // top page.
                if (Navigation.NavigationStack.Count >= 2 && addConfigurationPageIndex > 0 && addConfigurationPageIndex < Navigation.NavigationStack.Count - 2)
                {
                    // The loop walks down from the page below the top, so each removal leaves the
                    // lower indices unchanged. With stack [Root, ConfigsPage, SelectPage, AddPage,
                    // MappingsPage], Count is 5 and the index is 1. Indices 3 and then 2 are
                    // removed, and PopAsync leaves ConfigsPage on top.
                    for (int pageIndex = Navigation.NavigationStack.Count - 2; pageIndex > addConfigurationPageIndex; pageIndex--)
                    {
                        // This page is being discarded here, so its subscriptions are removed
                        // before it leaves the stack.
                        if (Navigation.NavigationStack[pageIndex] == this)
                        {
                            CleanUp();
                        }
                        Navigation.RemovePage(Navigation.NavigationStack[pageIndex]);
                    }
                }

                // Pops the top page, which is kept out of the loop so that PopAsync supplies the
                // visible transition.
                await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<ImportExportConfigurationsSelectViewModel>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });
            /* END Messaging Statements */
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ImportExportConfigurationsSelectViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ImportExportConfigurationsSelectViewModel>(this, "GoToImportExportConfigurationAddPage");
            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel>(this, "SaveImportExportConfiguration");
            MessagingCenter.Unsubscribe<ImportExportConfigurationsSelectViewModel>(this, "CleanUpOnExit");
            GC.Collect();
        }

        async void BackButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            await Navigation.PopAsync();
        }

        async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            mainGrid.RaiseChild(searchFrame);

            // A frame still at 0 would cover the page, so it is first placed just past the right
            // edge to slide in from there.
            if (searchFrame.TranslationX == 0)
            {
                searchFrame.TranslationX = Width + 1;
            }

            (BindingContext as ImportExportConfigurationsSelectViewModel).IsSearch = true;

            await Task.WhenAll(
                navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear)
                );

            searchEntry.Focus();

            // Keeps the normal empty view so EndSearchButton_Clicked can restore it.
            emptyView = importExportConfigurationsCollectionView.EmptyView;
            importExportConfigurationsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.Configuration);
        }

        async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();
         
            // Both animations run together over 300 ms and return the navigation grid and the
            // search frame to their starting places.
            await Task.WhenAll(
                searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                );

            (BindingContext as ImportExportConfigurationsSelectViewModel).IsSearch = false;
            (BindingContext as ImportExportConfigurationsSelectViewModel).SearchText = null;
            importExportConfigurationsCollectionView.EmptyView = emptyView;

            // The frame is lowered only after it has slid off screen, so it stays visible while it
            // animates.
            mainGrid.LowerChild(searchFrame);
        }

        void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as ImportExportConfigurationsSelectViewModel).SearchText = null;
        }

        async void EmptyViewAddConfigurationSfButton_Clicked(object sender, EventArgs e)
        {
            // Uses the same add page and flag as the GoToImportExportConfigurationAddPage message
            // handler.
            await Navigation.PushAsync(new ImportExportConfigurationAddPage(_isFromExport, null));
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }
    }
}
