/*
 * Code-behind for the page that lists import, export and update configurations. It reacts to
 * MessagingCenter messages from its view model, the context-menu popup, the selection-options
 * popup, the add and mapping view models, the shell and the toast service. The handlers keep the
 * collection view's multi-selection and the status bar colour in step, and push or pop pages. The
 * row's context-menu button stores the tapped configuration in a field, and the popup's later
 * messages act on it. Each subscription made in the constructor is undone by CleanUp, which runs
 * on back navigation and when the shell asks for clean-up.
 */
using MobileInventory.Helpers;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    /// <summary>
    /// Import and export configurations page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportConfigurationsPage : ContentPage
    {
        /// <summary>
        /// Set by contextMenuButton_Clicked before the popup opens, and read by each ContextMenu
        /// handler to know which configuration the edit, delete, export, copy or set-default action
        /// targets.
        /// </summary>
        private ConfigurationDisplay selectedImportExportConfiguration;
        /// <summary>
        /// Filled when a search starts and written back to the collection view when the search
        /// ends, so the search-specific empty message does not stay after searching.
        /// </summary>
        private object emptyView; // Original "EmptyView" of the collection view (search)

        /// <summary>
        /// Import and export configurations page constructor
        /// </summary>
        public ImportExportConfigurationsPage()
        {
            // Every handler below casts BindingContext to this view model type, so replacing the
            // binding context with another type would make those casts yield null.
            BindingContext = new ImportExportConfigurationsViewModel();
            InitializeComponent();

            // Subscriptions are registered with this page as subscriber, and each one needs a
            // matching Unsubscribe in CleanUp with the same sender type, argument type and message
            // name, or the handler keeps firing for a page that has been left.
            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel>(this, "GoToImportExportConfigurationAddPage", async (obj) =>
            {
                // The view model's IsNavigating flag is cleared only after the push has been
                // awaited, so it stays set while the add page is being pushed.
                await Navigation.PushAsync(new ImportExportConfigurationAddPage(false));
                (BindingContext as ImportExportConfigurationsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel, Configuration>(this, "GoToImportExportConfigurationEdit", async (obj, configuration) =>
            {
                await Navigation.PushAsync(new ConfigurationMappingsPage(configuration));
                (BindingContext as ImportExportConfigurationsViewModel).IsNavigating = false;
            });

            // Clears every selected row at once and restores the default status bar colour, read
            // from the application resources as an OnPlatform<Color> value.
            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel>(this, "ImportExportConfigurationsDeselectAllItems", (obj) =>
            {
                // Clear selection
                importExportConfigurationsCollectionView.SelectedItems.Clear();

                // Change osx status bar color
                Xamarin.Forms.DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            // The status bar turns dim grey only when the first item enters an empty selection, so
            // adding a second or later item does not repeat the call.
            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel, ConfigurationDisplay>(this, "ImportExportConfigurationsSelectItem", (obj, item) =>
            {
                if (importExportConfigurationsCollectionView.SelectedItems.Count == 0)
                {
                    Xamarin.Forms.DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }
                importExportConfigurationsCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<ImportExportConfigurationsViewModel, ConfigurationDisplay>(this, "ImportExportConfigurationsDeselectItem", (obj, item) =>
            {
                // Once the last selected item is removed, both selection flags on the view model
                // are reset and the status bar goes back to the default colour.
                importExportConfigurationsCollectionView.SelectedItems.Remove(item);

                //  In case multi selection mode is active but nothing is actually selected go back to normal mode
                if (importExportConfigurationsCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as ImportExportConfigurationsViewModel).IsSelection = false;
                    (BindingContext as ImportExportConfigurationsViewModel).NotSelection = true;

                    // Change osx status bar color
                    Xamarin.Forms.DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            // The full Configuration is fetched by id before the mappings page opens, and nothing
            // is pushed when that lookup returns null.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditImportExportConfigurationTapped", async (obj) =>
            {
                if (selectedImportExportConfiguration != null)
                {
                    var configuration = await (BindingContext as ImportExportConfigurationsViewModel).GetConfigurationById(selectedImportExportConfiguration.ConfigurationId.Value);
                    if (configuration != null)
                        await Navigation.PushAsync(new ConfigurationMappingsPage(configuration));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteImportExportConfigurationTapped", (obj) =>
            {
                if (selectedImportExportConfiguration != null)
                {
                    (BindingContext as ImportExportConfigurationsViewModel).DeleteImportExportConfiguration(selectedImportExportConfiguration.ConfigurationId.Value);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuExportImportExportConfigurationTapped", (obj) =>
            {
                if (selectedImportExportConfiguration != null)
                {
                    (BindingContext as ImportExportConfigurationsViewModel).ExportConfiguration(selectedImportExportConfiguration.ConfigurationId.Value);
                }
            });

            // The copy runs only after the user confirms the Yes/No alert; a missing selection or
            // a No answer ends the handler without changes.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuCopyImportExportConfigurationTapped", async (obj) =>
            {
                if (selectedImportExportConfiguration == null)
                    return;

                var alert = await DisplayAlert(AppResources.CopyConfiguration, AppResources.CopyConfigurationText, AppResources.Yes, AppResources.No);
                if (!alert)
                    return;

                (BindingContext as ImportExportConfigurationsViewModel).CopyImportExportConfiguration(selectedImportExportConfiguration.ConfigurationId.Value);
            });

            // Nothing happens for a configuration that is already the default; otherwise the type
            // picks which localized word fills both alert texts and which type is passed to
            // SetDefault, and a type other than Import, Export or Update falls through with no
            // action.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsDefaultImportExportConfigurationTapped", async (obj) =>
            {
                if (selectedImportExportConfiguration != null)
                {
                    if(!selectedImportExportConfiguration.IsDefault)
                    {
                        if (selectedImportExportConfiguration.Type == Models.ImportExportConfigurationType.Import)
                        {
                            var alert = await DisplayAlert(string.Format(AppResources.DefaultWithParameter, AppResources.Import.ToLower()), string.Format(AppResources.ChangeDefault, AppResources.Import.ToLower()), AppResources.Yes, AppResources.No);
                            if (!alert)
                                return;

                            (BindingContext as ImportExportConfigurationsViewModel).SetDefault(selectedImportExportConfiguration.ConfigurationId.Value, ImportExportConfigurationType.Import);
                        }
                        else if (selectedImportExportConfiguration.Type == Models.ImportExportConfigurationType.Export)
                        {
                            var alert = await DisplayAlert(string.Format(AppResources.DefaultWithParameter, AppResources.Export.ToLower()), string.Format(AppResources.ChangeDefault, AppResources.Export.ToLower()), AppResources.Yes, AppResources.No);
                            if (!alert)
                                return;

                            (BindingContext as ImportExportConfigurationsViewModel).SetDefault(selectedImportExportConfiguration.ConfigurationId.Value, ImportExportConfigurationType.Export);
                        }
                        else if(selectedImportExportConfiguration.Type == Models.ImportExportConfigurationType.Update)
                        {
                            var alert = await DisplayAlert(string.Format(AppResources.DefaultWithParameter, AppResources.Update.ToLower()), string.Format(AppResources.ChangeDefault, AppResources.Update.ToLower()), AppResources.Yes, AppResources.No);
                            if (!alert)
                                return;

                            (BindingContext as ImportExportConfigurationsViewModel).SetDefault(selectedImportExportConfiguration.ConfigurationId.Value, ImportExportConfigurationType.Update);
                        }
                    }
                }
            });

            // Only rows that are not yet selected are toggled, so rows already selected are not
            // switched off; the deselect-all handler below mirrors this by toggling only rows that
            // are selected.
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ImportExportConfigurationsSelectAllItems", (obj) =>
            {
                foreach (ConfigurationDisplay config in importExportConfigurationsCollectionView.ItemsSource)
                {
                    if (!config.IsSelected)
                        (BindingContext as ImportExportConfigurationsViewModel).ToggleSelection(config);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ImportExportConfigurationsDeselectAllItemsSelection", (obj) =>
            {
                foreach (ConfigurationDisplay config in importExportConfigurationsCollectionView.ItemsSource)
                {
                    if (config.IsSelected)
                        (BindingContext as ImportExportConfigurationsViewModel).ToggleSelection(config);
                }
            });

            // The list is reloaded first, then the top page of the navigation stack is popped.
            MessagingCenter.Subscribe<ImportExportConfigurationAddViewModel>(this, "ReloadImportExportConfigurationsList", (obj) =>
            {
                (BindingContext as ImportExportConfigurationsViewModel).LoadImportExportConfigurations();
                Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) => CleanUp());

            // After a configuration is saved, the list is reloaded and any pages between this list
            // page (or the configuration select page) and the top page are removed, so the final
            // pop lands on that page.
            MessagingCenter.Subscribe<ConfigurationMappingsViewModel>(this, "SaveImportExportConfiguration", async (obj) =>
            {
                (BindingContext as ImportExportConfigurationsViewModel).LoadImportExportConfigurations();

                // FirstOrDefault gives null when no such page is on the stack, and IndexOf(null)
                // then gives -1; any result below 1 makes the code look for
                // ImportExportConfigurationSelectPage instead.
                int indexOfPage = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationsPage).FirstOrDefault());
                if (indexOfPage < 1) // not found
                    indexOfPage = Navigation.NavigationStack.ToList().IndexOf(Navigation.NavigationStack.Where(n => n is ImportExportConfigurationSelectPage).FirstOrDefault());

                // Example: with the stack [root, this page, mappings page, A, B], Count is 5 and
                // indexOfPage is 1, which is below 3, so the loop removes index 3 (A) and then
                // index 2 (mappings page), leaving [root, this page, B] for PopAsync to pop back
                // to this page; with [root, this page, mappings page] the test 1 < 1 fails and
                // only the pop runs.
                if (Navigation.NavigationStack.Count >= 2 && indexOfPage > 0 && indexOfPage < Navigation.NavigationStack.Count - 2)
                {
                    // The loop walks downward from the page just below the top, so removing one
                    // page does not shift the indexes of the pages still to be removed.
                    for (int i = Navigation.NavigationStack.Count - 2; i > indexOfPage; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }

                await Navigation.PopAsync();
            });

            // Clean up on force close
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) => CleanUp());

            // The view model's IsToastShowing flag is cleared when the toast service reports that
            // a toast was dismissed.
            MessagingCenter.Subscribe<IToastService>(this, "ToastDismissedIos", (obj) =>
            {
                (BindingContext as ImportExportConfigurationsViewModel).IsToastShowing = false;
            });
        }

        /// <summary>
        /// Removes each subscription made in the constructor, including the two shell clean-up
        /// messages that call this method, then forces a garbage collection with System.GC.Collect.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel, string>(this, "DisplayError");

            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel>(this, "GoToImportExportConfigurationAddPage");

            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel, Configuration>(this, "GoToImportExportConfigurationEdit");

            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel>(this, "ImportExportConfigurationsDeselectAllItems");

            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel, ConfigurationDisplay>(this, "ImportExportConfigurationsSelectItem");

            MessagingCenter.Unsubscribe<ImportExportConfigurationsViewModel, ConfigurationDisplay>(this, "ImportExportConfigurationsDeselectItem");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditImportExportConfigurationTapped");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteImportExportConfigurationTapped");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuExportImportExportConfigurationTapped");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuCopyImportExportConfigurationTapped");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsDefaultImportExportConfigurationTapped");

            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ImportExportConfigurationsSelectAllItems");

            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ImportExportConfigurationsDeselectAllItemsSelection");

            MessagingCenter.Unsubscribe<ImportExportConfigurationAddViewModel>(this, "ReloadImportExportConfigurationsList");

            // Unsubscribe from clean up popup (AppShell)
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");

            MessagingCenter.Unsubscribe<ConfigurationMappingsViewModel>(this, "SaveImportExportConfiguration");

            // Unsubscribe from clean up popup on force close (AppShell)
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");

            MessagingCenter.Unsubscribe<IToastService>(this, "ToastDismissedIos");

            // Collect
            System.GC.Collect();
        }

        /// <summary>
        /// The hardware back button removes the subscriptions before the default back handling
        /// runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Unsubscribing from MessagingCenter
            CleanUp();

            // Go to previous page
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The configuration id is read from the text of the first child Label in the Grid two
        /// levels above the tapped button, so this relies on the item template keeping that layout;
        /// when the text does not parse, the id is 0 and the lookup runs with that value.
        /// </summary>
        private async void contextMenuButton_Clicked(object sender, System.EventArgs e)
        {
            // Get id of chosen configuration
            int.TryParse((((sender as Xamarin.Forms.Button).Parent.Parent as Xamarin.Forms.Grid).Children[0] as Xamarin.Forms.Label).Text, out int selectedImportExportConfigurationId);

            // Get reference to chosen configuration
            selectedImportExportConfiguration = (BindingContext as ImportExportConfigurationsViewModel).Configurations.Where(l => l.ConfigurationId == selectedImportExportConfigurationId).FirstOrDefault();

            // The context-menu popup opens only when the id matches a configuration in the view
            // model's list; the field keeps the matched item for the popup's later messages.
            if (selectedImportExportConfiguration != null)
            {
                // Push configuration context menu page to navigation stack
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedImportExportConfiguration, SenderItemType.ImportExportConfiguration, false));
            }
        }

        /// <summary>
        /// After the user confirms, the selected configurations are deleted through the view model,
        /// the selection is cleared and the status bar gets its default colour back.
        /// </summary>
        private async void DeleteSelectedButton_Clicked(object sender, System.EventArgs e)
        {
            // The confirmation text is built by inserting the lowercased localized name for
            // import/export configurations into the DeleteSelected format string.
            var alert = await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteSelected, AppResources.ImportExportConfigurations.ToLower()), AppResources.Yes, AppResources.No);
            if (!alert)
                return;

            (BindingContext as ImportExportConfigurationsViewModel).DeleteSelectedImportExportConfigurations();

            // Clear all selected items
            importExportConfigurationsCollectionView.SelectedItems.Clear();

            // Change osx status bar color
            Xamarin.Forms.DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
        }

        private async void MoreOptionsMenu_Clicked(object sender, System.EventArgs e)
        {
            // The popup receives true only when the number of selected rows equals the number of
            // configurations in the view model's list, for example 4 of 4, and false for any
            // smaller count such as 3 of 4.
            if (importExportConfigurationsCollectionView.SelectedItems.Count == (BindingContext as ImportExportConfigurationsViewModel).Configurations.Count)
            {
                var selectAll = true;
                // Push selection options page to navigation stack
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.ImportExportConfiguration));
            }
            else
            {
                var selectAll = false;
                // Push selection options page to navigation stack
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.ImportExportConfiguration));
            }
        }

        /// <summary>
        /// The in-page back button removes the subscriptions before popping, the same as the
        /// hardware back path.
        /// </summary>
        private async void BackButton_Clicked(object sender, System.EventArgs e)
        {
            CleanUp();
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Brings the search frame in front, slides it in from the right while the navigation grid
        /// slides 56 units up over 300 ms, focuses the entry and swaps in a search-specific empty
        /// message.
        /// </summary>
        private async void StartSearchButton_Clicked(object sender, System.EventArgs e)
        {
            // Move search frame to top (currently behind main grid)
            mainGrid.RaiseChild(searchFrame);

            // Set search frame to right with margin
            if (searchFrame.TranslationX == 0)
                searchFrame.TranslationX = Width + 1;

            // Set viewModel flag
            (BindingContext as ImportExportConfigurationsViewModel).IsSearch = true;

            // Animate navigation grid off screen and search frame to show up
            await Task.WhenAll(
                    navigationGrid.TranslateTo(0, -56, 300, Easing.Linear),
                    searchFrame.TranslateTo(0, 0, 300, Easing.Linear)
                );

            // Focus entry
            searchEntry.Focus();

            // Save original empty view and replace empty view label with corresponding empty view label (for filter)
            emptyView = importExportConfigurationsCollectionView.EmptyView;
            // The saved empty view has to be stored before this replacement, otherwise
            // EndSearchButton_Clicked would restore the search message rather than the page's
            // normal one.
            importExportConfigurationsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.Configuration);
        }

        /// <summary>
        /// Reverses the steps of StartSearchButton_Clicked: the animations finish first, then the
        /// search flag and text are reset, the saved empty view is restored and the frame is moved
        /// behind the grid again.
        /// </summary>
        private async void EndSearchButton_Clicked(object sender, System.EventArgs e)
        {
            // The entry loses focus before the search frame slides off to the right, one unit past
            // the page width, and the navigation grid moves back to its resting position.
            searchEntry.Unfocus();

            // Animate search frame off screen and add navigation grid back
            await Task.WhenAll(
                    searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                    navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                );

            // Reset viewModel flag
            (BindingContext as ImportExportConfigurationsViewModel).IsSearch = false;

            // Reset search text
            (BindingContext as ImportExportConfigurationsViewModel).SearchText = null;

            // Set original empty view again after reseting viewModel list
            importExportConfigurationsCollectionView.EmptyView = emptyView;

            // Move search frame back behind main grid
            mainGrid.LowerChild(searchFrame);
        }

        /// <summary>
        /// Clears the view model's search text but keeps search mode active and puts focus back in
        /// the entry so the user can type again.
        /// </summary>
        private void ClearSearchButton_Clicked(object sender, System.EventArgs e)
        {
            // Focus entry
            searchEntry.Focus();

            // Clear search text
            (BindingContext as ImportExportConfigurationsViewModel).SearchText = null;
        }

        /// <summary>
        /// The IsBusy check stops a second tap from pushing another add page while the first push
        /// is still being awaited; the flag is cleared once the push completes.
        /// </summary>
        private async void EmptyViewAddConfigurationSfButton_Clicked(object sender, System.EventArgs e)
        {
            if ((BindingContext as ImportExportConfigurationsViewModel).IsBusy)
                return;
            (BindingContext as ImportExportConfigurationsViewModel).IsBusy = true;

            await Navigation.PushAsync(new ImportExportConfigurationAddPage(false));

            (BindingContext as ImportExportConfigurationsViewModel).IsBusy = false;
        }
    }
}
