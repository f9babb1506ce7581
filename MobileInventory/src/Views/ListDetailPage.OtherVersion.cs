/*
 * Wires this list detail page to events raised by the options popup and filters page, turning them
 * into selection changes, navigation, alerts and status bar color changes. The constructor
 * attaches the handlers, and the private methods below take a sender plus a payload. Most of the
 * code reaches the view model by casting BindingContext to ListDetailViewModel, so that binding
 * context must be set before any handler fires. Deleting the list and the "CleanUp" message from
 * AppShell both go through CleanUp.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class ListDetailPage : ContentPage
    {
        public ListDetailPage(int listId)
        {
            // Stored before anything else because the edit and delete handlers read this.listId.
            this.listId = listId;

            InitializeComponent();

            ListDetailOptionsPopupPage.ListDetailOptionsOnThreeDotsTapped += async (obj, errorMessage) => await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);

            ListDetailOptionsPopupPage.ListDetailOptionsOnEditListNameTapped += (obj) => Navigation.PushAsync(new ListAddPage(this.listId));

            ListDetailOptionsPopupPage.ListDetailOptionsOnSelectTapped += (obj, item) =>
            {
                // The first selected item marks entry into selection mode by dimming the status
                // bar. Later additions leave the color as it is.
                if (listItemsCollectionView.SelectedItems.Count == 0)
                {
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }
                listItemsCollectionView.SelectedItems.Add(item);
            }; 
            
            ListDetailOptionsPopupPage.ListDetailOptionsOnSelectCanceledTapped += (obj, item) =>
            {
                // Removal only happens while something is selected. When the last item goes, for
                // example when the count drops from 1 to 0, the view model leaves selection mode
                // and the tab and status bar colors are restored.
                if (listItemsCollectionView.SelectedItems.Count > 0)
                {
                    listItemsCollectionView.SelectedItems.Remove(item);
                    if (listItemsCollectionView.SelectedItems.Count == 0)
                    {
                        (BindingContext as ListDetailViewModel).IsSelection = false;
                        (BindingContext as ListDetailViewModel).NotSelection = true;
                        (BindingContext as ListDetailViewModel).MockTabBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                        // The resource is an OnPlatform<Color>, and the explicit cast to Color
                        // yields the value for the current platform.
                        DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                    }
                }
            };

            // Clears the selection and restores the status bar on the main thread. Unlike the
            // single-item cancel handler, it does not reset the view model's selection flags.
            ListDetailOptionsPopupPage.ListDetailOptionsOnMultiSelectionCancelTapped += (obj) => Device.BeginInvokeOnMainThread(() =>
            {
                listItemsCollectionView.SelectedItems.Clear();
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            ListDetailOptionsPopupPage.ListDetailOptionsOnMultiSelectOn += async (obj) =>
            {
                // DisplayAlert returns true only when the accept button (SelectNotShown) is
                // pressed.
                var answer = await DisplayAlert(AppResources.SelectionMode, AppResources.SelectWhatToSelect, AppResources.SelectNotShown, AppResources.Cancel);
                if (answer)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only unselected items are toggled, so this pass never deselects
                        // anything.
                        foreach (var item in (BindingContext as ListDetailViewModel).ListItems.Where(i => !i.IsSelected))
                        {
                            (BindingContext as ListDetailViewModel).ToggleSelection(item);
                        }
                        // If fewer items are shown than exist in the full list, for example 20 of
                        // 50, the remaining 30 are loaded and selected by the view model.
                        if ((BindingContext as ListDetailViewModel).ListItems.Count < (BindingContext as ListDetailViewModel).ListItemsList.Count)
                        {
                            (BindingContext as ListDetailViewModel).LoadAndSelectAllNotShownListItems();
                        }
                    });
                }    
            };

            ListDetailOptionsPopupPage.ListDetailOptionsOnMultiSelectOff += async (obj) =>
            {
                // The accept button is DeselectAll. Cancel leaves the selection untouched.
                var answer = await DisplayAlert(AppResources.SelectionMode, AppResources.DeselectWhatToDeselect, AppResources.DeselectAll, AppResources.Cancel);
                if (answer)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Deselect all selected items
                        foreach (var item in (BindingContext as ListDetailViewModel).ListItems.Where(i => i.IsSelected))
                        {
                            (BindingContext as ListDetailViewModel).ToggleSelection(item);
                        }
                    });
                }
            };

            // Uses the constructor's listId parameter together with the tapped item, and opens the
            // popup animated.
            ListDetailOptionsPopupPage.ListDetailOptionsOnItemQuantityChange += (obj, item) => Navigation.PushPopupAsync(new ItemQuantityChangePopupPage(listId, item), true);

            ListDetailOptionsPopupPage.ListDetailOptionsOnDeleteListTapped += (obj) =>
            {
                // CleanUp runs before the message goes out. The message carries this page as
                // sender and the list id as payload.
                CleanUp();
                MessagingCenter.Send(this, "DeleteListFromDetail", this.listId);
            };

            ListDetailFiltersPage.ListDetailFiltersOnSingleBatchEntryButtonTapped += async (obj) =>
            {
                // The returned flag is treated as the state before the switch. It decides whether
                // the barcode-related UI is rebuilt.
                var tabBeforeChangeSingleEntry = await ((BindingContext as ListDetailViewModel).ChangeSingleEntry());
                // In single-entry mode the mock tab grid is pulled up by 46 units; otherwise its
                // margin is zero.
                mockTabGrid.Margin = isSingleEntry ? new Thickness(0,-46,0,0) : 0;
                // A zero-length translation moves the list down 56 units at once. It is not
                // awaited.
                listItemsCollectionView.TranslateTo(0, 56, 0, Easing.Linear);
                if (tabBeforeChangeSingleEntry)
                {
                    // After the barcode UI changes, the list offset is set back to 0.
                    BarcodesRelatedUiChanges();
                    listItemsCollectionView.TranslateTo(0, 0, 0);
                }
            };

            ListDetailFiltersPage.ListDetailFiltersOnShowItemsToVisitCountTapped += (obj) =>
            {
                // The keyboard opens only in batch-add search mode while the entry still shows the
                // batch search placeholder.
                if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd && isSearchBatch && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                {
                    batchSearchEntry.ShowKeyboard();
                }
            };

            ListDetailFiltersPage.ListDetailFiltersOnStartFromBeginButtonTapped += (obj) =>
            {
                Device.BeginInvokeOnMainThread(async () => await ScanAllItemsBarcode());
            };

            // Subscribes with this page as the subscriber, for messages sent by AppShell.
            MessagingCenter.Subscribe<AppShell>(this, "CleanUp", (obj) => CleanUp());
        }

        private void SelectFirstItemFromDb(ListDetailViewModel obj)
        {
            // FirstOrDefault gives null for an empty list, which clears the selection.
            itemsFromDbCollectionView.SelectedItem = (BindingContext as ListDetailViewModel).ItemsFromDb.FirstOrDefault();
        }

        private async void SuspendScannerAndHideKeyboard(ListDetailViewModel obj)
        {
            // Hardware scanning is suspended only when a DataWedge scanner exists on a Zebra
            // device with DataWedge enabled. Clearing _acceptScannedBarcode makes later scans be
            // ignored.
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();
            }
            // A 1 ms jump down 56 units, followed by a 300 ms slide back to 0, animates the list
            // into place.
            await listItemsCollectionView.TranslateTo(0, 56, 1, Easing.Linear);
            await listItemsCollectionView.TranslateTo(0, 0, 300, Easing.Linear);
            // The entry's own keyboard is hidden if visible; otherwise the platform keyboard
            // helper is used.
            if (batchSearchEntry.IsKeyboardVisible)
            {
                batchSearchEntry.HideKeyboard();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        /// <summary>
        /// Flips the view model's flash flag.
        /// </summary>
        private void keyboardScannerToggleButton_Clicked(Button sender, EventArgs e)
        {
            (BindingContext as ListDetailViewModel).IsScannerFlashOn = !(BindingContext as ListDetailViewModel).IsScannerFlashOn;
        }

        private void ItemFromDbSelected(ItemsViewModel obj, ItemDisplay selectedItem)
        {
            (BindingContext as ListDetailViewModel).ExecuteSelectItemFromDbOnTapCommand(selectedItem);

            // Dismiss popup if opened
            if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ItemsPage)
            {
                Navigation.PopModalAsync();
            }
        }

        private void ShowAutoSaveOptionsPopup(ListDetailViewModel obj, string barcode)
        {
            // The open flag blocks a second popup while one is showing. The barcode is kept for
            // later use.
            if (!isAutoSaveOptionsPopupOpen)
            {
                (BindingContext as ListDetailViewModel).IsBatchAnalyzing = false;
                newItemBeforeSaveConfirmationBarcode = barcode;
                Navigation.PushPopupAsync(new ItemAutoSaveOptionPopupPage(barcode, true), true);
                isAutoSaveOptionsPopupOpen = true;
            }
        }

        private void ListDetailOptionsPopupPage_ListDetailOnListItemAdded(ListItemAddViewModel obj, int? newListItemId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Scrolls without animation to the first item so that it is visible.
                listItemsCollectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);
            });

            (BindingContext as ListDetailViewModel).IsCollectionEmpty = (BindingContext as ListDetailViewModel).ListItems.Count == 0;
            // A full-item check runs only when the sender supplies the new item's id.
            if (newListItemId != null)
            {
                (BindingContext as ListDetailViewModel).CheckNewListItemFull((int)newListItemId);
            }
        }

        private async void ListDetailPage_ListDetailOnSelectedListItemChange(ListDetailViewModel obj, ListItemDisplay tappedItem)
        {
            // Runs the command on the sending view model (obj), not on the BindingContext.
            await obj.ExecuteEnterListItemFullOnTapCommand(tappedItem);
        }

        private void FocusBatchSearchEntry(ListDetailViewModel obj)
        {
            // Focus is marshalled to the main thread because the caller may be on another thread.
            Device.BeginInvokeOnMainThread(() => batchSearchEntry.Focus());
        }

        private void ListDetailOptionsPopupPage_ListDetailOnDeleteListItemFull(ListItemAddViewModel obj, int listItemId)
        {
            (BindingContext as ListDetailViewModel).RemoveListItemFull(listItemId);
        }
    }
}
