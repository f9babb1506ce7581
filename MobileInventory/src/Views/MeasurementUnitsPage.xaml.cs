/*
 * Shows the list of measurement units and turns MessagingCenter messages from the view model, the
 * popups, the add page's view model and the shell into navigation, alerts, collection view
 * selection changes and status bar colour changes. Both constructors end in InitializePage, which
 * creates the view model, inflates the XAML and registers fifteen subscriptions. CleanUp removes
 * those same fifteen, and the back buttons and three cleanup messages call it. In select mode the
 * page hides its add button and closes itself with PopModalAsync instead of PopAsync. Per-row
 * actions go through a context menu popup: the tapped unit is stored in _selectedMeasurementUnit,
 * and the popup's messages act on that field.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Helpers.Controls;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementUnitsPage : ContentPage
    {
        /// <summary>
        /// Unit whose context menu was opened last. The three ContextMenu handlers act on it, and
        /// they do nothing while it is null.
        /// </summary>
        private MeasurementUnitDisplay _selectedMeasurementUnit;
        /// <summary>
        /// Stays false when the parameterless constructor is used, so that path always behaves as
        /// the ordinary list page.
        /// </summary>
        private readonly bool _isSelect;
        private readonly MeasurementUnitDisplay _currentMeasurementUnit;

        /// <summary>
        /// Leaves _isSelect false and _currentMeasurementUnit null, so the view model is built with
        /// null and false.
        /// </summary>
        public MeasurementUnitsPage()
        {
            InitializePage();
        }

        public MeasurementUnitsPage(MeasurementUnitDisplay currentMeasurementUnit, bool isSelect)
        {
            // Both fields must be set before InitializePage, because it passes them to the view
            // model and branches on _isSelect.
            _isSelect = isSelect;
            _currentMeasurementUnit = currentMeasurementUnit;
            InitializePage();
        }

        private void InitializePage()
        {
            // The binding context is assigned before InitializeComponent, so the bindings created
            // from the XAML find the view model as soon as they exist.
            BindingContext = new MeasurementUnitsViewModel(_currentMeasurementUnit, _isSelect);
            InitializeComponent();

            // Select mode gets its own back glyph, and it hides the floating add button, so units
            // can't be created from this page in that mode.
            if (_isSelect)
            {
                backButton.Text = "\uF00D";
                addMeasurementUnitFab.IsVisible = false;
            }
            else
            {
                // Outside select mode, both the glyph and the button style depend on the platform:
                // iOS gets the large toolbar style and other platforms the medium one.
                backButton.Text = Device.RuntimePlatform == "iOS" ? "\uF053" : "\uF060";
                backButton.Style = Device.RuntimePlatform == "iOS" ? (Style)Application.Current.Resources["MockToolbarButtonLarge"] : (Style)Application.Current.Resources["MockToolbarButtonMedium"];
            }

            // Every subscription below is keyed on this page. Each needs an Unsubscribe in CleanUp
            // with the same sender type, argument type and message name, or it stays registered.
            MessagingCenter.Subscribe<MeasurementUnitsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel>(this, "GoToMeasurementUnitAddPage", async (obj) =>
            {
                // A null id opens the add page for a new unit, and the edit message below passes
                // the unit's id instead. IsNavigating is cleared only after the push has finished.
                await Navigation.PushAsync(new MeasurementUnitAddPage(null, _isSelect));
                (BindingContext as MeasurementUnitsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel, int>(this, "GoToMeasurementUnitEdit", async (obj, measurementUnitId) =>
            {
                await Navigation.PushAsync(new MeasurementUnitAddPage(measurementUnitId, _isSelect));
                (BindingContext as MeasurementUnitsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel>(this, "MeasurementUnitsDeselectAllItems", (obj) =>
            {
                // Clears the whole selection on the collection view and restores the default
                // status bar colour.
                measurementUnitsCollectionView.SelectedItems.Clear();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitsSelectItem", (obj, item) =>
            {
                // The count is checked before Add, so the status bar turns grey only when the
                // selection goes from zero items to one.
                if (measurementUnitsCollectionView.SelectedItems.Count == 0)
                {
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }
                measurementUnitsCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitsDeselectItem", (obj, item) =>
            {
                // Once the last selected item is removed, the view model's flags switch back to
                // non-selection mode and the default status bar colour returns.
                measurementUnitsCollectionView.SelectedItems.Remove(item);

                if (measurementUnitsCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as MeasurementUnitsViewModel).IsSelection = false;
                    (BindingContext as MeasurementUnitsViewModel).NotSelection = true;
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            // Editing from the context menu pushes onto the navigation stack, whereas the add
            // button pushes a modal page.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditMeasurementUnitTapped", async (obj) =>
            {
                if (_selectedMeasurementUnit != null)
                {
                    await Navigation.PushAsync(new MeasurementUnitAddPage(_selectedMeasurementUnit.MeasurementUnitId, _isSelect));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteMeasurementUnitTapped", (obj) =>
            {
                if (_selectedMeasurementUnit != null)
                {
                    (BindingContext as MeasurementUnitsViewModel).DeleteMeasurementUnit(_selectedMeasurementUnit.MeasurementUnitId.Value);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsDefaultMeasurementUnitTapped", async (obj) =>
            {
                if (_selectedMeasurementUnit != null)
                {
                    // Nothing happens for a unit that is already the default. Otherwise the user
                    // must confirm before SetDefault runs.
                    if (!_selectedMeasurementUnit.IsDefault)
                    {
                        bool isAnswerYes = await DisplayAlert(string.Format(AppResources.DefaultWithParameter, AppResources.MeasurementUnit.ToLower()),
                                                              string.Format(AppResources.ChangeDefault, AppResources.MeasurementUnit.ToLower()),
                                                              AppResources.Yes, AppResources.No);
                        if (isAnswerYes)
                        {
                            (BindingContext as MeasurementUnitsViewModel).SetDefault(_selectedMeasurementUnit.MeasurementUnitId.Value);
                        }
                    }
                }
            });
            
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "MeasurementUnitsSelectAllItems", (obj) =>
            {
                // Goes through ToggleSelection for each item rather than setting flags directly.
                // It skips items that are already selected, so none of them gets toggled off.
                foreach (MeasurementUnitDisplay item in measurementUnitsCollectionView.ItemsSource)
                {
                    if (!item.IsSelected)
                    {
                        (BindingContext as MeasurementUnitsViewModel).ToggleSelection(item);
                    }
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "MeasurementUnitsDeselectAllItemsSelection", (obj) =>
            {
                // Mirror of select-all: it toggles only the items that are currently selected.
                foreach (MeasurementUnitDisplay item in measurementUnitsCollectionView.ItemsSource)
                {
                    if (item.IsSelected)
                    {
                        (BindingContext as MeasurementUnitsViewModel).ToggleSelection(item);
                    }
                }
            });

            // Sent after the add/edit page saves. The list is reloaded first, and then the top
            // page is popped, modally in select mode and from the stack otherwise.
            MessagingCenter.Subscribe<MeasurementUnitAddViewModel>(this, "ReloadMeasurementUnitsList", (obj) =>
            {
                (BindingContext as MeasurementUnitsViewModel).LoadMeasurementUnits();

                if (_isSelect)
                {
                    Navigation.PopModalAsync();
                }
                else
                {
                    Navigation.PopAsync();
                }
                

            });

            // Three cleanup triggers share CleanUp. The force-close message leaves a page in
            // select mode subscribed.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                if (!_isSelect)
                {
                    CleanUp();
                }
            });
        }

        /// <summary>
        /// Removes all fifteen subscriptions made in InitializePage and then forces a garbage
        /// collection.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel>(this, "GoToMeasurementUnitAddPage");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, int>(this, "GoToMeasurementUnitEdit");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel>(this, "MeasurementUnitsDeselectAllItems");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitsSelectItem");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitsDeselectItem");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditMeasurementUnitTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteMeasurementUnitTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuSetAsDefaultMeasurementUnitTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "MeasurementUnitsSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "MeasurementUnitsDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<MeasurementUnitAddViewModel>(this, "ReloadMeasurementUnitsList");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel>(this, "CleanUpOnClose");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");
            GC.Collect();
        }

        /// <summary>
        /// The hardware back button also unsubscribes before the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Recovers the row's id from the layout: the button's grandparent is a Grid, and its first
        /// child is a Label holding the id as text. For example, the text "7" gives id 7, and the
        /// first unit with id 7 is stored. If parsing fails, the id stays 0.
        /// </summary>
        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            var selectedMeasurementUnitId = 0;
            int.TryParse(((((sender as Button).Parent.Parent) as Grid).Children[0] as Label).Text, out selectedMeasurementUnitId);
            // The field is overwritten even when no unit matches. A miss leaves it null, so no
            // popup opens and the context actions do nothing until a row is found.
            _selectedMeasurementUnit = (BindingContext as MeasurementUnitsViewModel).MeasurementUnits.Where(l => l.MeasurementUnitId == selectedMeasurementUnitId).FirstOrDefault();

            if (_selectedMeasurementUnit != null)
            {
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(_selectedMeasurementUnit, SenderItemType.MeasurementUnit, false), true);
            }
        }

        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // After confirmation, the view model deletes the selected units, and the page itself
            // clears the collection view selection and the grey status bar.
            bool isAnswerYes = await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteSelected, AppResources.MeasurementUnits.ToLower()), AppResources.Yes, AppResources.No);
            if (isAnswerYes)
            {
                (BindingContext as MeasurementUnitsViewModel).DeleteSelectedMeasurementUnits();
                measurementUnitsCollectionView.SelectedItems.Clear();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // The popup gets true when the selection count equals the number of units in the view
            // model, e.g. 5 of 5 gives true and 4 of 5 gives false.
            if (measurementUnitsCollectionView.SelectedItems.Count == (BindingContext as MeasurementUnitsViewModel).MeasurementUnits.Count)
            {
                bool selectAll = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.MeasurementUnit), true);
            }
            else
            {
                bool selectAll = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.MeasurementUnit), true);
            }
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            // Unsubscribes before leaving, then closes the way the page was opened: modally in
            // select mode, otherwise from the stack.
            CleanUp();
            if (_isSelect)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        private void AddMeasurementUnitButton_Clicked(object sender, EventArgs e)
        {
            // Opens the add page modally and does not await the push.
            Navigation.PushModalAsync(new MeasurementUnitAddPage(null, _isSelect));

        }
        private async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            // Raises the search frame above the navigation grid. On the first search the frame is
            // still at 0, so it is moved to Width + 1, just off the right edge, and then slides
            // in.
            mainGrid.RaiseChild(searchFrame);
            if (searchFrame.TranslationX == 0)
            {
                searchFrame.TranslationX = this.Width + 1;
            }
            (BindingContext as MeasurementUnitsViewModel).IsSearch = true;
            // The navigation grid moves up 100 while the frame slides to 0. Both animations run
            // together for 300 ms.
            await Task.WhenAll(navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear));
            searchEntry.Focus();
            // The empty view switches to a search-specific message while searching.
            measurementUnitsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.MeasurementUnit);
        }

        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();
            // Reverses the opening animation: the frame goes back just past the right edge and the
            // navigation grid returns to 0. The search flags are reset only after both animations
            // finish.
            await Task.WhenAll(searchFrame.TranslateTo(this.Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear));
            (BindingContext as MeasurementUnitsViewModel).IsSearch = false;
            (BindingContext as MeasurementUnitsViewModel).SearchText = null;
            measurementUnitsCollectionView.EmptyView = AppResources.NoMeasurementUnitsInDb;
            // Lowering the frame undoes the earlier RaiseChild, so the navigation grid is on top
            // again.
            mainGrid.LowerChild(searchFrame);
        }
        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            // Keeps search mode open and puts the focus back in the entry, clearing only the text.
            searchEntry.Focus();
            (BindingContext as MeasurementUnitsViewModel).SearchText = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // On iOS only, the page waits 100 ms after appearing and then sets the status bar to
            // PrimaryColor.
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
