/*
 * Code-behind for the items list page, which runs either as the main tab or as a page opened from
 * a list detail, an item-add flow or an items check, picked by the three constructor flags.
 * InitializePage creates the ItemsViewModel, builds the XAML, adjusts the toolbar for the mode,
 * optionally hooks up a DataWedge scanner, and subscribes to MessagingCenter messages from the
 * view model, popups, other pages and the shell. Those handlers turn view-model requests into
 * navigation, alerts, status-bar colour changes and bulk selection work. CleanUp removes the
 * subscriptions and the scanner handler, and is called on close, on exit and on back navigation.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// Mode flags passed to ItemsViewModel; when any one is true the page runs in its
        /// opened-from-elsewhere mode rather than as the main tab.
        /// </summary>
        private Boolean isFromListDetail;
        private Boolean isFromListDetailItemAdd;
        private Boolean isFromItemsCheck;
        /// <summary>
        /// Item whose context menu is open, looked up by id in contextMenuButton_Clicked and used
        /// by the edit and delete menu handlers.
        /// </summary>
        private ItemDisplay selectedItem;
        /// <summary>
        /// The popup this page last opened; the menu handlers compare the message sender with it.
        /// </summary>
        private ContextMenuPopupPage contextMenuPopup;
        private Boolean isNavigating;
        /// <summary>
        /// Restored into itemsCollectionView.EmptyView whenever the search is closed.
        /// </summary>
        private Object emptyView;
        /// <summary>
        /// Set to true by the handlers that open ItemAddPage or close the filters page.
        /// </summary>
        private bool _shouldntReloadItems;

        /// <summary>
        /// Set to true only when a page is built in main-tab mode.
        /// </summary>
        public static Boolean IsMainActive;

        private IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// HandleOnScanDataCollected forwards a scan only while this is true; closing the search
        /// sets it back to false.
        /// </summary>
        private bool _acceptScannedBarcode;

        /// <summary>
        /// Main-tab mode: all three flags keep their default false.
        /// </summary>
        public ItemsPage()
        {
            InitializePage();
        }

        public ItemsPage(Boolean isFromListDetail, Boolean isFromListDetailItemAdd = false, Boolean isFromItemsCheck = false)
        {
            this.isFromListDetail = isFromListDetail;
            this.isFromListDetailItemAdd = isFromListDetailItemAdd;
            this.isFromItemsCheck = isFromItemsCheck;

            InitializePage();
        }

        private void InitializePage()
        {
            // The view model is assigned before InitializeComponent so the XAML bindings resolve
            // against it as the page is built.
            BindingContext = new ItemsViewModel(isFromListDetail, isFromListDetailItemAdd, isFromItemsCheck);

            InitializeComponent();

            // In the opened-from-elsewhere modes the menu glyph becomes a back glyph, the add
            // button is hidden and the tab bar is removed for this page.
            if (isFromListDetail || isFromListDetailItemAdd || isFromItemsCheck)
            {
                // Both glyph and style are chosen by platform, with the larger button style on
                // iOS.
                backButton.Text = Device.RuntimePlatform == "iOS" ? "\uF053" : "\uF060";
                backButton.Style = Device.RuntimePlatform == "iOS" ? (Style)Application.Current.Resources["MockToolbarButtonLarge"] : (Style)Application.Current.Resources["MockToolbarButtonMedium"];

                addItemFab.IsVisible = false;
                Shell.SetTabBarIsVisible(this, false);
            }
            else
            {
                backButton.Text = "\uF0C9";

                IsMainActive = true;
            }

            // The scanner is set up only on a Zebra device with the DataWedge preference on;
            // otherwise _dataWedgeScanner stays null, and CleanUp and the search-close handler
            // check for that.
            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                DataWedgeHelpers.SuspendScanner();
                // Removed again in CleanUp so a discarded page stops receiving scans.
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }

            // Each subscription is keyed by sender type, argument type and message name; CleanUp
            // must unsubscribe with the same three for a handler to be removed.
            MessagingCenter.Subscribe<ItemsViewModel>(this, "GoToItemAddPage", async (obj) =>
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                _shouldntReloadItems = true;
                // IsNavigating on the view model is cleared only after the modal push has
                // completed.
                await Navigation.PushModalAsync(new ItemAddPage((BindingContext as ItemsViewModel).ItemsList, (BindingContext as ItemsViewModel).ItemCustomFields));
                (BindingContext as ItemsViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ItemsViewModel, String>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            // The item argument is not used; only the status bar colour changes, marshalled to the
            // main thread.
            MessagingCenter.Subscribe<ItemsViewModel, ItemDisplay>(this, "ItemsSelectItem", (obj, item) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                });
            });

            MessagingCenter.Subscribe<ItemsViewModel, ItemDisplay>(this, "ItemsDeselectItem", (obj, item) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);

                });
            });

            // Same flow as GoToItemAddPage, but the page opens on an existing item by id.
            MessagingCenter.Subscribe<ItemsViewModel, int>(this, "GoToItemDetail", async (obj, itemId) =>
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                _shouldntReloadItems = true;
                await Navigation.PushModalAsync(new ItemAddPage((BindingContext as ItemsViewModel).ItemsList, (BindingContext as ItemsViewModel).ItemCustomFields, itemId));
                (BindingContext as ItemsViewModel).IsNavigating = false;

            });

            MessagingCenter.Subscribe<ItemsViewModel>(this, "ItemsDeselectAllItems", (obj) =>
            {
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditItemTapped", async (obj) =>
            {
                // Messages from any ContextMenuPopupPage other than the one this page opened last
                // are ignored, as are those arriving with no item selected.
                if (selectedItem != null && obj == contextMenuPopup)
                {
                    _shouldntReloadItems = true;
                    await Navigation.PushModalAsync(new ItemAddPage((BindingContext as ItemsViewModel).ItemsList, (BindingContext as ItemsViewModel).ItemCustomFields, selectedItem.ItemId));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteItemTapped", (obj) =>
            {
                if (selectedItem != null && obj == contextMenuPopup)
                {
                    (base.BindingContext as ItemsViewModel).DeleteItem(selectedItem.ItemId);
                }
            });

            // Selection toggling runs on a background task while the activity indicator is raised
            // above the list.
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ItemsSelectAllItems", async (obj) =>
            {
                mainGrid.RaiseChild(loadingItemsActivityIndicator);
                (BindingContext as ItemsViewModel).IsLoadingItems = true;

                await Task.Run(() =>
                {
                    foreach (ItemDisplay item in (base.BindingContext as ItemsViewModel).Items.Where(i => !i.IsSelected))
                    {
                        (base.BindingContext as ItemsViewModel).ToggleSelection(item);
                    }

                    // Items holds only the loaded part of ItemsList; with, say, 50 of 200 loaded,
                    // the 50 shown are toggled in the loop and the other 150 are loaded and
                    // selected here.
                    if ((base.BindingContext as ItemsViewModel).Items.Count < (base.BindingContext as ItemsViewModel).ItemsList.Count)
                    {
                        (base.BindingContext as ItemsViewModel).LoadAndSelectAllNotShownItems();
                    }
                });

                (BindingContext as ItemsViewModel).IsLoadingItems = false;
                // Lowering the indicator after the await puts the list back on top once the work
                // has finished.
                mainGrid.LowerChild(loadingItemsActivityIndicator);
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ItemsDeselectAllItemsSelection", async (obj) =>
            {
                mainGrid.RaiseChild(loadingItemsActivityIndicator);
                (BindingContext as ItemsViewModel).IsLoadingItems = true;

                await Task.Run(() =>
                {
                    // Unlike select-all, only items already loaded into Items are toggled.
                    foreach (ItemDisplay item in (base.BindingContext as ItemsViewModel).Items.Where(i => i.IsSelected))
                    {
                        (base.BindingContext as ItemsViewModel).ToggleSelection(item);
                    }
                });

                (BindingContext as ItemsViewModel).IsLoadingItems = false;
                mainGrid.LowerChild(loadingItemsActivityIndicator);
            });

            // Deletion and the status-bar reset happen only when the user confirms.
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "ItemsDeleteAllItems", async (obj) =>
            {
                if (await DisplayAlert(AppResources.Delete, AppResources.DeleteAllItems, AppResources.Yes, AppResources.No))
                {
                    (BindingContext as ItemsViewModel).DeleteAllItems();
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            MessagingCenter.Subscribe<ItemAddViewModel, int>(this, "ReloadItemsItemAdd", async (obj, itemId) =>
            {
                // ModalStack.LastOrDefault is the topmost modal, so the pop happens only when
                // ItemAddPage is in front; the item display is refreshed either way.
                if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ItemAddPage)
                {
                    await Navigation.PopModalAsync();
                }

                (BindingContext as ItemsViewModel).RefreshItemDisplay(itemId);
            });

            MessagingCenter.Subscribe<ItemsFiltersPage>(this, "ApplyFiltersItems", async (obj) =>
            {
                _shouldntReloadItems = true;
                // Only the main-tab page pops the filters modal itself.
                if (!isFromListDetail && !isFromListDetailItemAdd && !isFromItemsCheck)
                {
                    if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ItemsFiltersPage)
                    {
                        await Navigation.PopModalAsync();
                    }
                }
            });

            MessagingCenter.Subscribe<ItemsFiltersPage>(this, "ItemsFiltersClosedWithoutApply", async (obj) =>
            {
                _shouldntReloadItems = true;
                if (!isFromListDetail && !isFromListDetailItemAdd && !isFromItemsCheck)
                {
                    if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ItemsFiltersPage)
                    {
                        await Navigation.PopModalAsync();
                    }
                }
            });

            // Setting IsRefreshingItems to true asks the view model to reload after storages
            // change or data is imported.
            MessagingCenter.Subscribe<StoragesViewModel>(this, "ReloadItemsAfterStorageChange", (obj) =>
            {
                (base.BindingContext as ItemsViewModel).IsRefreshingItems = true;
            });

            MessagingCenter.Subscribe<ImportDataViewModel>(this, "ReloadItemsAfterImport", (obj) =>
            {
                (base.BindingContext as ItemsViewModel).IsRefreshingItems = true;
            });

            // Only the opened-from-elsewhere modes clean up when the view model reports closing.
            MessagingCenter.Subscribe<ItemsViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                if (isFromListDetail || isFromListDetailItemAdd || isFromItemsCheck)
                {
                    searchEntry.Unfocus();
                    CleanUp();
                }
            });

            // Sent by the shell on exit; cleans up in every mode.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            // Whether the user buys or cancels, IsNavigating is cleared after the alert.
            MessagingCenter.Subscribe<ItemsViewModel>(this, "ItemsLimitReached", async (obj) =>
            {
                if (await DisplayAlert(AppResources.LimitedAccess, String.Format(AppResources.ItemsLimitReachedText, App.ItemsLimit), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper()))
                {
                    await Navigation.PushAsync(new PurchaseOptionsPage());
                }

                (BindingContext as ItemsViewModel).IsNavigating = false;
            });

            // Closing the search slides the search frame one pixel past the right edge and the
            // navigation grid back to 0 at once, over 300 ms, then resets the search state.
            MessagingCenter.Subscribe<AppShell>(this, "CloseSearch", async (obj) =>
            {
                searchEntry.Unfocus();
                await Task.WhenAll(
                    searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                    navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                );
                (BindingContext as ItemsViewModel).IsSearch = false;
                (BindingContext as ItemsViewModel).SearchText = null;
                // Restores the empty view, lowers the search frame and shows the tab bar again.
                itemsCollectionView.EmptyView = emptyView;
                mainGrid.LowerChild(searchFrame);
                Shell.SetTabBarIsVisible(this, true);

                // Scans stop being accepted and DataWedgeHelpers.SuspendScanner is called.
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();
                }
            });

            // The view model's ExportItems is called when the items options popup sends
            // ExportItems.
            MessagingCenter.Subscribe<ItemsOptionsPopupPage>(this, "ExportItems", (obj) =>
            {
                (BindingContext as ItemsViewModel).ExportItems();
            });

            // IsToastShowing on the view model is cleared when an iOS toast is dismissed.
            MessagingCenter.Subscribe<IToastService>(this, "ToastDismissedIos", (obj) =>
            {
                (BindingContext as ItemsViewModel).IsToastShowing = false;
            });
        }

        /// <summary>
        /// Unsubscribes with the same sender types, argument types and names as InitializePage,
        /// then detaches the scanner handler.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ItemsViewModel>(this, "GoToItemAddPage");
            MessagingCenter.Unsubscribe<ItemsViewModel, String>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ItemsViewModel, ItemDisplay>(this, "ItemsSelectItem");
            MessagingCenter.Unsubscribe<ItemsViewModel, ItemDisplay>(this, "ItemsDeselectItem");
            MessagingCenter.Unsubscribe<ItemsViewModel, int>(this, "GoToItemDetail");
            MessagingCenter.Unsubscribe<ItemsViewModel>(this, "ItemsDeselectAllItems");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditItemTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteItemTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ItemsSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "ItemsDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<ItemAddViewModel, int>(this, "ReloadItemsItemAdd");
            MessagingCenter.Unsubscribe<ItemsFiltersPage>(this, "ApplyFiltersItems");
            MessagingCenter.Unsubscribe<ItemsFiltersPage>(this, "ItemsFiltersClosedWithoutApply");
            MessagingCenter.Unsubscribe<StoragesViewModel>(this, "ReloadItemsAfterStorageChange");
            MessagingCenter.Unsubscribe<ImportDataViewModel>(this, "ReloadItemsAfterImport");
            MessagingCenter.Unsubscribe<ItemsViewModel>(this, "CleanUpOnClose");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<ItemsViewModel>(this, "ItemsLimitReached");
            MessagingCenter.Unsubscribe<AppShell>(this, "CloseSearch");
            MessagingCenter.Unsubscribe<ItemsOptionsPopupPage>(this, "ExportItems");
            MessagingCenter.Unsubscribe<IToastService>(this, "ToastDismissedIos");

            // Null when the scanner was never set up in InitializePage.
            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }

            // Forces a garbage collection after the handlers are released.
            GC.Collect();
        }

        /// <summary>
        /// Scans arriving while _acceptScannedBarcode is false are dropped; others go to
        /// DataWedgeScannedItem.
        /// </summary>
        private void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {
            if (_acceptScannedBarcode)
            {
                DataWedgeScannedItem(data);
            }
        }

        /// <summary>
        /// Back closes an open search first, with the same steps as CloseSearch but without waiting
        /// for the animations and without suspending the scanner.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((base.BindingContext as ItemsViewModel).IsSearch)
            {
                searchEntry.Unfocus();
                // The animations are started and not awaited, because this override must return at
                // once.
                _ = Task.WhenAll(
                    searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                    navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                );
                (base.BindingContext as ItemsViewModel).IsSearch = false;
                (base.BindingContext as ItemsViewModel).SearchText = null;
                itemsCollectionView.EmptyView = emptyView;
                mainGrid.LowerChild(searchFrame);
                Shell.SetTabBarIsVisible(this, true);

                // In the opened-from-elsewhere modes one back press both closes the search and
                // leaves the page, so cleanup runs before the default back handling.
                if (isFromListDetail || isFromListDetailItemAdd || isFromItemsCheck)
                {
                    CleanUp();
                    return base.OnBackButtonPressed();
                }

                // Returning true consumes the back press in main-tab mode, so only the search
                // closes.
                return true;
            }

            // With no search open, back always cleans up and falls through to the default
            // behaviour.
            CleanUp();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Requires the item template layout: the button's parent's parent is a Grid whose first
        /// child is a Label holding the item id as text.
        /// </summary>
        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // The menu opens only after LoadedAllItems is true.
            if ((BindingContext as ItemsViewModel).LoadedAllItems)
            {
                // A label text such as "42" gives id 42; text that does not parse leaves the id 0.
                int.TryParse(((((((Button)sender).Parent).Parent as Grid).Children[0]) as Label).Text, out int selectedItemId);
                selectedItem = (BindingContext as ItemsViewModel).Items.Where(l => l.ItemId == selectedItemId).FirstOrDefault();

                // No popup opens when no loaded item has the parsed id.
                if (selectedItem != null)
                {
                    contextMenuPopup = new ContextMenuPopupPage(selectedItem, SenderItemType.Item, false);
                    await Navigation.PushPopupAsync(contextMenuPopup);
                }
            }
        }

        /// <summary>
        /// Deletes the selected items only after confirmation, using the lower-case Items word in
        /// the prompt, then resets the status bar colour.
        /// </summary>
        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.Delete, String.Format(AppResources.DeleteSelected, AppResources.Items.ToLower()), AppResources.Yes, AppResources.No))
            {
                (BindingContext as ItemsViewModel).DeleteSelectedItems();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }
    }
}
