/*
 * Code-behind for the page that shows one inventory list: it builds the ListDetailViewModel, sets
 * up the item templates and, on Zebra devices set to use DataWedge, hooks the hardware scanner.
 * Most of its behaviour is driven by MessagingCenter messages sent by the view model, the option,
 * filter and quantity popups and the shell. The handlers navigate, show or hide the scanner grid
 * behind a loading indicator, and reload items after saves. A few page-level flags are shared by
 * these handlers to gate incoming scans and to stop the same navigation from running twice.
 * CleanUp undoes the subscriptions and the scanner hook, and the close button, the back button and
 * the shell's close message all call it.
 */
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListDetailPage : ContentPage
    {
        /// <summary>
        /// Id of the list shown; GoToItemEdit passes it on to ListItemAddPage.
        /// </summary>
        private int listId;

        private string newItemBeforeSaveConfirmationBarcode;
        /// <summary>
        /// True until the list-limit alert has been shown once; the constructor and the batch and
        /// camera-batch setup messages set it back to true so the alert can appear again.
        /// </summary>
        private bool isFirstTimeCameraBatch;
        private bool isSearchBatch;
        private bool _isFirstEntry = true;
        /// <summary>
        /// Shared guard against double navigation: the edit-list, filter and auto-save-popup paths
        /// each set it before they navigate and skip their work while it is already set.
        /// </summary>
        private bool isNavigating;
        /// <summary>
        /// Set while the auto-save options popup is up; while set, DisplayError closes the popups
        /// instead of showing an alert, and OpenItemAutoSaveOptionPopup does nothing.
        /// </summary>
        private bool isAutoSaveOptionsPopupOpen;

        /// <summary>
        /// Only assigned on Zebra devices with DataWedge turned on, so every use of it elsewhere
        /// must allow for null.
        /// </summary>
        private IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// Gate on DataWedge scans: scans are dropped until batch setup, ReenableScanner or the end
        /// of a quantity edit sets it, and it is cleared while the auto-save popup opens.
        /// </summary>
        private bool _acceptScannedBarcode = false;

        public ListDetailPage(int listId)
        {
            // The binding context is set before InitializeComponent so that the XAML bindings
            // resolve against the view model as soon as they are created.
            BindingContext = new ListDetailViewModel(listId);

            InitializeComponent();
            listItemsCollectionView.ItemTemplate = new DataTemplate(LoadListItemTemplate);
            itemsFromDbCollectionView.ItemTemplate = CreateDbItemTemplate();

            this.listId = listId;

            isFirstTimeCameraBatch = true;
            isSearchBatch = true;

            // The hardware scanner is switched to intent scanning but left suspended;
            // SaveItemAccordingToSelectedListDetail, ReenableScanner or ReenableDataWedgeScanner
            // resume it later.
            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                DataWedgeHelpers.SuspendScanner();

                // The handler is removed again in CleanUp.
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }

            // Errors from the view model are shown as an alert, except while the auto-save popup
            // is open, when every popup is closed instead.
            MessagingCenter.Subscribe<ListDetailViewModel, string>(this, "DisplayError", (sender, arg) =>
            {
                if (!isAutoSaveOptionsPopupOpen)
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlert(AppResources.Error, arg, AppResources.OKText));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => await Navigation.PopAllPopupAsync());
                }
            });

            MessagingCenter.Subscribe<ListDetailViewModel>(this, "GoToAddItemPage", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushModalAsync(new ItemAddPage(null, null)));
            });

            // Edit-list request from the options popup; it pushes ListAddPage for the list id that
            // the view model currently holds.
            MessagingCenter.Subscribe<ListDetailOptionsPopupPage>(this, "OptionEditListTapped", (sender) =>
            {
                // Blocks a second edit page from being pushed by repeated taps until the push is
                // done.
                if (!isNavigating)
                {
                    isNavigating = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new ListAddPage((BindingContext as ListDetailViewModel).List.ListId));
                        isNavigating = false;
                    });
                }
            });

            // Selecting and deselecting a single item both send the view model back through
            // ToggleListItemsSelectAll, which keeps its select-all state in line with the
            // selection.
            MessagingCenter.Subscribe<ListDetailViewModel, ListItemDisplay>(this, "ListDetailSelectItem", (sender, listItem) =>
            {
                (BindingContext as ListDetailViewModel).ToggleListItemsSelectAll();
            });

            MessagingCenter.Subscribe<ListDetailViewModel, ListItemDisplay>(this, "ListDetailDeselectItem", (sender, listItem) =>
            {
                (BindingContext as ListDetailViewModel).ToggleListItemsSelectAll();
            });

            // Only the collection view's own selection is cleared here; the view model's item
            // flags are left unchanged.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "ListDetailDeselectAllItems", (sender) =>
            {
                listItemsCollectionView.SelectedItems.Clear();
            });

            // The view's selection is cleared first, and the view model then marks every item that
            // passes the current filter as selected.
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ItemsSelectAllListItems", (sender) =>
            {
                listItemsCollectionView.SelectedItems.Clear();
                (BindingContext as ListDetailViewModel).SelectAllFilteredListItems();
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ItemsDeselectAllListItemsSelection", (sender) =>
            {
                listItemsCollectionView.SelectedItems.Clear();
                (BindingContext as ListDetailViewModel).DeselectAllFilteredListItems();
                // The DefaultStatusBarColor resource is an OnPlatform<Color>, so it is cast to
                // that type first and then to Color.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<ListDetailViewModel, ListItemDisplay>(this, "GoToItemQuantityEdit", (sender, listItem) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushPopupAsync(new ItemQuantityChangePopupPage(listItem.Id, listItem)));
            });

            // Runs after the filters page applies its choices: it filters the items again, closes
            // the modal if one is open and colors the filter button to show whether a filter is
            // active.
            MessagingCenter.Subscribe<ListDetailFiltersPage>(this, "ApplyFiltersListDetail", (sender) =>
            {
                (BindingContext as ListDetailViewModel).FilterItems();
                if (Navigation.ModalStack.Count > 0)
                    Navigation.PopModalAsync();

                if ((BindingContext as ListDetailViewModel).IsFiltered)
                {
                    // Set color to a custom color according to the app design
                    filterToolbarItem.BackgroundColor = Color.FromHex("#fcb06c");
                }
                else
                {
                    // Set color to original color
                    filterToolbarItem.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                }

                isNavigating = false;
            });

            MessagingCenter.Subscribe<ListDetailFiltersPage>(this, "ListDetailFiltersClosedWithoutApply", (sender) =>
            {
                isNavigating = false;
            });

            MessagingCenter.Subscribe<ListDetailViewModel>(this, "FinishItemAddToList", (sender) =>
            {
                this.itemsFromDbCollectionView.SelectedItem = null;
            });

            // ItemsSource is a plain IEnumerable, so it is cast to object to test for a first
            // element; the list scrolls to index 0 only when it holds at least one item.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "SelectFirstItemFromDb", (sender) =>
            {
                Device.InvokeOnMainThreadAsync(() =>
                {
                    if (itemsFromDbCollectionView.ItemsSource != null)
                    {
                        var enumerable = itemsFromDbCollectionView.ItemsSource.Cast<object>();

                        var firstItem = enumerable.FirstOrDefault();
                        if (firstItem != null)
                            itemsFromDbCollectionView.ScrollTo(0);
                    }
                });
            });

            // Resets the view for single-entry mode: no database item selected, _isFirstEntry set
            // again, list at the top, and on Android the camera scanner reinitialised.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "SingleEntryInitialSettings", (sender) =>
            {
                itemsFromDbCollectionView.SelectedItem = null;

                _isFirstEntry = true;

                Device.InvokeOnMainThreadAsync(() =>
                {
                    if (itemsFromDbCollectionView.ItemsSource != null)
                    {
                        itemsFromDbCollectionView.ScrollTo(0);
                    }

                    _dataWedgeScanner?.SetBarcodeInput(false, false);
                });

                if (Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send<ScannerViewModel>((BindingContext as ListDetailViewModel).ScannerViewModel, "ReInitializeScanner");
                }
            });

            // Resets the view for batch-entry mode: it optionally clears the batch search text,
            // rearms the list-limit alert, reinitialises the camera scanner and sends
            // UnsuscribeScanJS, then starts accepting DataWedge scans.
            MessagingCenter.Subscribe<ListDetailViewModel, bool>(this, "BatchEntryInitialSettings", (sender, clearText) =>
            {
                if (clearText)
                {
                    (BindingContext as ListDetailViewModel).BatchSearchText = string.Empty;
                }
                isFirstTimeCameraBatch = true;
                isSearchBatch = true;

                MessagingCenter.Send<ScannerViewModel>((BindingContext as ListDetailViewModel).ScannerViewModel, "ReInitializeScanner");
                MessagingCenter.Send(this, "UnsuscribeScanJS");

                _acceptScannedBarcode = true;

                // The tab has changed: the default input method is applied to the batch entry.
                Grid_Swiped(false);
            });

            // Camera batch mode rearms the same flags as batch entry and then toggles the
            // batch-add popup.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "CameraBatchInitialSettings", (sender) =>
            {
                isFirstTimeCameraBatch = true;
                isSearchBatch = true;
                OpenCloseBatchAddPopup();
            });

            // A task delaying 150 ms is started first, so the loading popup is shown for at least
            // that long while the list and scanner grid are hidden behind the activity indicator.
            MessagingCenter.Subscribe<ItemsViewModel, ItemDisplay>(this, "ListDetailItemSelected", async (obj, item) =>
            {
                var task = Task.Run(async delegate
                {
                    await Task.Delay(150);
                    return 42;
                });

                // The push is not awaited so the views below are hidden at once; the PopPopupAsync
                // further down then removes this loading popup.
                _ = Navigation.PushPopupAsync(new LoadingPopup("LoadingItems")); // Not awaiting
                itemsFromDbCollectionView.IsVisible = false;
                scannerGrid.IsVisible = false;
                scannerGridLoadingAI.IsVisible = true;

                await task;

                // Only once the loading popup has been popped is the auto-save options popup for
                // the chosen item pushed; the popup flag is set and the hidden views are shown
                // again.
                var page = new ItemAutoSaveOptionPopupPage(item, "ListDetail");
                await Navigation.PopPopupAsync(); // Wait for this to finish
                await Navigation.PushPopupAsync(page);

                isAutoSaveOptionsPopupOpen = true;

                itemsFromDbCollectionView.IsVisible = true;
                scannerGrid.IsVisible = true;
                scannerGridLoadingAI.IsVisible = false;
            });

            // A barcode that needs a save choice opens the auto-save popup unless one is already
            // open or a navigation is under way. Scans stop and both flags stay set until
            // ReenableScanner, or another handler, clears them.
            MessagingCenter.Subscribe<ListDetailViewModel, string>(this, "OpenItemAutoSaveOptionPopup", (obj, barcode) =>
            {
                if (!isAutoSaveOptionsPopupOpen && !isNavigating)
                {
                    _acceptScannedBarcode = false;
                    isNavigating = true;
                    isAutoSaveOptionsPopupOpen = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushPopupAsync(new ItemAutoSaveOptionPopupPage(barcode, false, "ListDetail"));
                    });
                }
            });

            // The user chose how to save: the popup counts as closed and the loading indicator
            // replaces the scanner grid until FinishListItemAdd shows it again.
            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedListDetail", (sender) =>
            {
                isAutoSaveOptionsPopupOpen = false;

                itemsFromDbCollectionView.IsVisible = false;
                scannerGrid.IsVisible = false;
                scannerGridLoadingAI.IsVisible = true;

                if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    DataWedgeHelpers.ResumeScanner();
                }
            });

            // The auto-save popup closed without a save: it reopens all three gates, tells the
            // camera it may auto-capture and retake, and resumes DataWedge.
            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableScanner", (sender) =>
            {
                _acceptScannedBarcode = true;
                isAutoSaveOptionsPopupOpen = false;
                isNavigating = false;

                MessagingCenter.Send(this, "AutoTakeEnabled");
                MessagingCenter.Send(this, "TriggerRetakeCamera");

                if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    DataWedgeHelpers.ResumeScanner();
                }
            });

            // After a quantity edit the page accepts DataWedge scans again.
            MessagingCenter.Subscribe<ItemQuantityChangePopupPage>(this, "ItemQuantityChangeFinished", (sender) =>
            {
                _acceptScannedBarcode = true;
            });

            // The scanner grid is hidden behind the loading indicator with DataWedge, or when
            // camera batch add is off; in camera batch add without DataWedge it stays visible.
            MessagingCenter.Subscribe<ListItemAddViewModel, int?>(this, "FinishListItemAdd", async (obj, listId) =>
            {
                if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    scannerGrid.IsVisible = false;
                    scannerGridLoadingAI.IsVisible = true;
                }
                else if (!(BindingContext as ListDetailViewModel).IsCameraBatchAdd)
                {
                    scannerGrid.IsVisible = false;
                    scannerGridLoadingAI.IsVisible = true;
                }

                // After a 200 ms pause the tables are recreated and the view model reloads its
                // items before the scanner grid is shown again.
                await Task.Delay(200);

                await DependencyService.Get<IDatabaseConnection>().RecreateTablesAsync();
                (BindingContext as ListDetailViewModel).RefreshItems();

                bool keepScanningChangesOnce = false;
                if (PreferencesHelpers.GetKeepScanning())
                {
                    PreferencesHelpers.SetKeepScanning(PreferencesHelpers.KeepScanningMode.OFF);
                    keepScanningChangesOnce = true;
                }


                if (keepScanningChangesOnce)
                {
                    PreferencesHelpers.SetKeepScanning(PreferencesHelpers.KeepScanningMode.ONCE);
                    keepScanningChangesOnce = false;
                }

                isAutoSaveOptionsPopupOpen = false;
                scannerGrid.IsVisible = true;
                scannerGridLoadingAI.IsVisible = false;

                // In camera batch add the retake is left to the ReenableScanner message; in the
                // other modes it is sent here.
                if ((BindingContext as ListDetailViewModel).IsCameraBatchAdd)
                {
                    // Do not trigger retake in this case, will be triggered by ReenableScanner message
                }
                else
                {
                    MessagingCenter.Send(this, "TriggerRetakeCamera");
                }
            });

            // The edit page gets the view model's full item collection together with the item's
            // ListItemId and this page's list id.
            MessagingCenter.Subscribe<ListDetailViewModel, ListItemDisplay>(this, "GoToItemEdit", (sender, item) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushModalAsync(new ListItemAddPage((BindingContext as ListDetailViewModel).ListItems, item.ListItemId, listId)));
            });

            // Lets the shell run CleanUp when it closes this page from outside.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpListDetailOnClose", (sender) =>
            {
                CleanUp();
            });

            // The limit warning is shown once; the flag then stays false until a batch or
            // camera-batch setup message, or a new page, resets it.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "ListItemsLimitReached", async (sender) =>
            {
                if (isFirstTimeCameraBatch)
                {
                    await DisplayAlert(AppResources.ListLimitReachedTitle, AppResources.ListLimitReachedWarning, AppResources.OKText);
                    isFirstTimeCameraBatch = false;
                }
            });

            MessagingCenter.Subscribe<ListDetailOptionsPopupPage>(this, "OptionFillWithAllItemsTapped", async (sender) =>
            {
                await (BindingContext as ListDetailViewModel).ConfirmFillListWithAllItems();
            });

            // Runs after the list is filled with all items and follows the same reload sequence as
            // FinishListItemAdd. It then also shows the database list again and always sends
            // AutoTakeEnabled and TriggerRetakeCamera.
            MessagingCenter.Subscribe<ListDetailViewModel>(this, "FinishFillWithAllItems", async (sender) =>
            {
                if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    scannerGrid.IsVisible = false;
                    scannerGridLoadingAI.IsVisible = true;
                }
                else
                {
                    scannerGrid.IsVisible = false;
                    scannerGridLoadingAI.IsVisible = true;
                }

                await Task.Delay(200);

                await DependencyService.Get<IDatabaseConnection>().RecreateTablesAsync();
                (BindingContext as ListDetailViewModel).RefreshItems();

                bool keepScanningChangesOnce = false;
                if (PreferencesHelpers.GetKeepScanning())
                {
                    PreferencesHelpers.SetKeepScanning(PreferencesHelpers.KeepScanningMode.OFF);
                    keepScanningChangesOnce = true;
                }


                if (keepScanningChangesOnce)
                {
                    PreferencesHelpers.SetKeepScanning(PreferencesHelpers.KeepScanningMode.ONCE);
                    keepScanningChangesOnce = false;
                }

                itemsFromDbCollectionView.IsVisible = true;
                scannerGrid.IsVisible = true;
                scannerGridLoadingAI.IsVisible = false;

                MessagingCenter.Send(this, "AutoTakeEnabled");
                MessagingCenter.Send(this, "TriggerRetakeCamera");
            });

            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableDataWedgeScanner", (sender) =>
            {
                DataWedgeHelpers.ResumeScanner();
            });

            MessagingCenter.Subscribe<ListDetailViewModel>(this, "ReFocusBatchSearchEntry", (sender) =>
            {
                // The entry is reached through a null-conditional call and focused on the main
                // thread.
                Device.InvokeOnMainThreadAsync(() => batchSearchEntry?.Focus());
            });

            MessagingCenter.Subscribe<ListDetailOptionsPopupPage>(this, "OptionDeleteListTapped", async (sender) =>
            {
                await DeleteShownListConfirmation();
            });

            // An item removed from the add/edit page is dropped from this page's view model by its
            // id.
            MessagingCenter.Subscribe<ListItemAddViewModel, int>(this, "RemoveListItemFull", (sender, listItemId) =>
            {
                (BindingContext as ListDetailViewModel).RemoveListItemFull(listItemId);
            });
        }

        /// <summary>
        /// Undoes every subscription made in the constructor. MessagingCenter matches on the sender
        /// and argument types as well as the message name, so each call repeats the exact generic
        /// arguments used when subscribing; a mismatch would leave that handler subscribed.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListDetailViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "GoToAddItemPage");
            MessagingCenter.Unsubscribe<ListDetailOptionsPopupPage>(this, "OptionEditListTapped");
            MessagingCenter.Unsubscribe<ListDetailViewModel, ListItemDisplay>(this, "ListDetailSelectItem");
            MessagingCenter.Unsubscribe<ListDetailViewModel, ListItemDisplay>(this, "ListDetailDeselectItem");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "ListDetailDeselectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ItemsSelectAllListItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ItemsDeselectAllListItemsSelection");
            MessagingCenter.Unsubscribe<ListDetailViewModel, ListItemDisplay>(this, "GoToItemQuantityEdit");
            MessagingCenter.Unsubscribe<ListDetailFiltersPage>(this, "ApplyFiltersListDetail");
            MessagingCenter.Unsubscribe<ListDetailFiltersPage>(this, "ListDetailFiltersClosedWithoutApply");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "FinishItemAddToList");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "SelectFirstItemFromDb");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "SingleEntryInitialSettings");
            MessagingCenter.Unsubscribe<ListDetailViewModel, bool>(this, "BatchEntryInitialSettings");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "CameraBatchInitialSettings");
            MessagingCenter.Unsubscribe<ItemsViewModel, ItemDisplay>(this, "ListDetailItemSelected");
            MessagingCenter.Unsubscribe<ListDetailViewModel, string>(this, "OpenItemAutoSaveOptionPopup");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedListDetail");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableScanner");
            MessagingCenter.Unsubscribe<ItemQuantityChangePopupPage>(this, "ItemQuantityChangeFinished");
            MessagingCenter.Unsubscribe<ListItemAddViewModel, int?>(this, "FinishListItemAdd");
            MessagingCenter.Unsubscribe<ListDetailViewModel, ListItemDisplay>(this, "GoToItemEdit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpListDetailOnClose");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "ListItemsLimitReached");
            MessagingCenter.Unsubscribe<ListDetailOptionsPopupPage>(this, "OptionFillWithAllItemsTapped");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "FinishFillWithAllItems");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableDataWedgeScanner");
            MessagingCenter.Unsubscribe<ListDetailViewModel>(this, "ReFocusBatchSearchEntry");
            MessagingCenter.Unsubscribe<ListDetailOptionsPopupPage>(this, "OptionDeleteListTapped");
            MessagingCenter.Unsubscribe<ListItemAddViewModel, int>(this, "RemoveListItemFull");
            (BindingContext as ListDetailViewModel)?.CleanUp();

            // The scanner field is null on devices without DataWedge, so the handler is only
            // removed when it was added.
            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }

            GC.Collect();
        }

        /// <summary>
        /// DataWedge callback: a scan reaches DataWedgeScannedItem only while _acceptScannedBarcode
        /// is true; otherwise it is dropped.
        /// </summary>
        void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {
            if (_acceptScannedBarcode)
            {
                DataWedgeScannedItem(data);
            }
        }

        /// <summary>
        /// The page cleans up before it is popped, and it pops only when it is itself on top of the
        /// navigation stack, so no other page is removed.
        /// </summary>
        private async void CloseListDetailButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();

            // If the stack contains at least 1 item for popping, and the popped item is a ListDetailPage, pop it
            if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.LastOrDefault() is ListDetailPage lDetPage)
            {
                await Navigation.PopAsync();
            }
        }

        private async void MoreOptionsButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new ListDetailOptionsPopupPage());
        }

        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // The message is the DeleteSelected format filled with the lower-cased Items text.
            string message = string.Format(AppResources.DeleteSelected, AppResources.Items.ToLower());
            var response = await DisplayAlert(AppResources.Delete, message, AppResources.Yes, AppResources.No);
            if (response)
            {
                (BindingContext as ListDetailViewModel).DeleteSelectedItems();
                // After the view model deletes the items, the view's own selection is cleared and
                // the status bar is set back to its default color.
                listItemsCollectionView.SelectedItems.Clear();

                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // When the number of selected items equals the full ListItemsList count (5 of 5, for
            // example), the selection popup is opened with true; any smaller count, such as 4 of
            // 5, opens it with false.
            if ((BindingContext as ListDetailViewModel).ListItems.Where(i => i.IsSelected).ToList().Count == (BindingContext as ListDetailViewModel).ListItemsList.Count)
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(true, SenderItemType.ListItem));
            }
            else
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(false, SenderItemType.ListItem));
            }
        }

        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ListDetailViewModel).SearchText = null;
        }

        /// <summary>
        /// Guarded by isNavigating so that quick repeated taps push the filters page only once.
        /// </summary>
        private async void FilterToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;

                var vm = BindingContext as ListDetailViewModel;
                // The view model resets its filter choices before the lists for the filters page
                // are built.
                vm.SetInitialFilters();

                // Categories are grouped so each appears once; null or empty names are dropped and
                // the rest are sorted, so items in "Tools", "", "Tools" and "Food" give ["Food",
                // "Tools"].
                List<string> availableCategories = vm.ListItemsList
                    .GroupBy(l => l.Category)
                    .Where(l => !string.IsNullOrEmpty(l.Key))
                    .OrderBy(l => l.Key)
                    .Select(l => l.Key)
                    .ToList();

                // Each item's Tags string is split on commas and every tag not yet seen is added
                // in the order met, so "red,blue" and "blue,green" give red, blue, green; items
                // whose Tags is null add nothing.
                List<string> availableTags = new List<string>();
                foreach (var listItem in vm.ListItemsList)
                {
                    List<string> listItemTags = new List<string>();

                    if (listItem.Tags != null)
                    {
                        listItemTags = listItem.Tags.Split(',').ToList();
                    }
                    else
                    {
                        listItemTags = null;
                    }

                    if (listItemTags != null)
                    {
                        foreach (var tag in listItemTags)
                        {
                            if (!availableTags.Contains(tag))
                            {
                                availableTags.Add(tag);
                            }
                        }
                    }
                }
                
                // The keyboard is closed before the modal opens, through the batch entry when it
                // owns the keyboard and through the platform keyboard helper otherwise.
                if (batchSearchEntry.IsKeyboardVisible) { batchSearchEntry.HideKeyboard(); }
                else { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); }

                await Navigation.PushModalAsync(new ListDetailFiltersPage(vm.SortFields, vm.SortOrders, vm.FilterFields, availableCategories, availableTags));
                isNavigating = false;
            }
        }

        /// <summary>
        /// While a search is open, back only ends the search, and returning true keeps the page;
        /// otherwise the page cleans up before the default back handling closes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as ListDetailViewModel).IsSearch)
            {
                EndSearch();

                return true;
            }

            // Cleanup before invoking base.OnBackButtonPressed()
            CleanUp();

            return base.OnBackButtonPressed();
        }

        private void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            EndSearch();
        }

        /// <summary>
        /// The one button switches between starting and ending a search, depending on the view
        /// model's IsSearch.
        /// </summary>
        private void ToogleSearchButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ListDetailViewModel).IsSearch)
            {
                EndSearch();
            }
            else
            {
                StartSearch();
            }
        }

        /// <summary>
        /// Brings the navigation grid and search frame to the front, then slides the search frame
        /// in from the right while the mock tab bar moves 56 units up, both over 300 ms.
        /// </summary>
        private async void StartSearch()
        {
            mainGrid.RaiseChild(navigationGrid);
            mainGrid.RaiseChild(searchFrame);

            // A TranslationX of 0 means the frame sits in its resting place, so it is first moved
            // to Width + 1, just past the right edge, for the slide to start from there.
            if (searchFrame.TranslationX == 0)
            {
                searchFrame.TranslationX = this.Width + 1;
            }

            (BindingContext as ListDetailViewModel).IsSearch = true;

            await Task.WhenAll(
                mockTabGrid.TranslateTo(0, -56, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear));

            (BindingContext as ListDetailViewModel).IsMockTabVisible = false;

            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd)
            {
                (BindingContext as ListDetailViewModel).IsBatchEntryAddSearchVisible = false;
            }

            if ((BindingContext as ListDetailViewModel).IsCameraBatchAdd)
            {
                (BindingContext as ListDetailViewModel).IsCameraBatchScannerVisible = false;
            }

            // The search entry takes focus, and the empty view is set to the search-specific "no
            // results" text.
            searchEntry.Focus();
            listItemsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.Item);
        }
    }
}
