/*
 * Handles events and lifecycle for the list detail page, reading and writing state on the
 * ListDetailViewModel held in BindingContext. Batch entry has a keyboard mode and a scan mode,
 * switched by one button or forced on appearing. On a Zebra device with DataWedge enabled and a
 * scanner object, scan mode makes the entry read-only, and scans arrive through
 * DataWedgeScannedItem instead of typed text. Each switch into or out of scan mode, and each
 * disappearance, sets _acceptScannedBarcode and resumes or suspends DataWedge together. Handlers
 * that await a modal push share the isNavigating flag, so taps made while a push is awaited are
 * ignored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.Models;
using MobileInventory.Helpers.Classes;

namespace MobileInventory.Views
{
    public partial class ListDetailPage
    {
        #region Methods
        /// <summary>
        /// Slides the search frame to Width + 1, fully past the right edge, while the tab grid
        /// slides back to zero, both over 300 ms. Search state is cleared only after both
        /// animations finish.
        /// </summary>
        async void EndSearch()
        {
            searchEntry.Unfocus();
            (BindingContext as ViewModels.ListDetailViewModel).IsMockTabVisible = true;

            await Task.WhenAll
            (
                searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                mockTabGrid.TranslateTo(0, 0, 300, Easing.Linear)
            );

            (BindingContext as ViewModels.ListDetailViewModel).IsSearch = false;
            (BindingContext as ViewModels.ListDetailViewModel).SearchText = null;
            // Shows again whichever batch panel, entry or camera, was active before the search.
            if ((BindingContext as ViewModels.ListDetailViewModel).IsBatchEntryAdd)
                (BindingContext as ViewModels.ListDetailViewModel).IsBatchEntryAddSearchVisible = true;
            if ((BindingContext as ViewModels.ListDetailViewModel).IsCameraBatchAdd)
                (BindingContext as ViewModels.ListDetailViewModel).IsCameraBatchScannerVisible = true;
            listItemsCollectionView.EmptyView = null;
            // Sends the search frame to the back of mainGrid's children now that it is off screen.
            mainGrid.LowerChild(searchFrame);
        }

        /// <summary>
        /// Opens the edit page for the first selected item only; selection mode ends before the
        /// push.
        /// </summary>
        async void EditSelectedButton_Clicked(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;

                // If SelectedItems is null or empty, nothing opens, but the flag is still reset
                // below.
                if (listItemsCollectionView.SelectedItems is object)
                {
                    var result = listItemsCollectionView.SelectedItems.Cast<ViewModels.ListItemDisplay>().FirstOrDefault();

                    if (result is object)
                    {
                        (BindingContext as ViewModels.ListDetailViewModel).ExecuteEndSelectionCommand();
                        await Navigation.PushModalAsync(new ListItemAddPage((BindingContext as ViewModels.ListDetailViewModel).ListItems, result.ListItemId, listId));
                    }
                }

                isNavigating = false;
            }
        }

        /// <summary>
        /// Clears the batch text and the GTIN-14 flag together, so the flag never outlives its
        /// text.
        /// </summary>
        void ClearBatchSearchButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ViewModels.ListDetailViewModel).BatchSearchText = null;
            (BindingContext as ViewModels.ListDetailViewModel).IsGtin14Barcode = false;
        }

        /// <summary>
        /// The isNavigating guard drops further taps until the modal push completes.
        /// </summary>
        async void SearchInNewPageButton_Clicked(object sender, EventArgs e)
        {
            if (!isNavigating)
            {
                isNavigating = true;
                await Navigation.PushModalAsync(new ItemsPage(true));
                isNavigating = false;
            }
        }

        void KeyboardScannerToggleButton_Clicked(object sender, EventArgs e)
        {
            // Entering scan mode stops the soft keyboard from showing on focus and hides any
            // keyboard already open.
            if (!(BindingContext as ViewModels.ListDetailViewModel).IsScanMode)
            {
                batchSearchEntry.ShowVirtualKeyboardOnFocus = false;
                // WaitingForScan is shown only when DataWedge is in use; otherwise BatchScanItem
                // is shown and the entry stays editable.
                batchSearchEntry.Placeholder = App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() ? AppResources.WaitingForScan : AppResources.BatchScanItem;
                keyboardScannerToggleButton.Text = "\uF11C";
                (BindingContext as ViewModels.ListDetailViewModel).IsScanMode = true;
                // With DataWedge, input arrives only through DataWedgeScannedItem, so the entry is
                // made read-only and scans are accepted.
                if (_dataWedgeScanner is object && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                    batchSearchEntry.IsReadOnly = true;
                }

                batchSearchEntry.HideKeyboard();
            }
            else
            {
                batchSearchEntry.ShowVirtualKeyboardOnFocus = true;
                batchSearchEntry.Placeholder = AppResources.BatchSearchItem;
                keyboardScannerToggleButton.Text = "\uF02A";
                (BindingContext as ViewModels.ListDetailViewModel).IsScanMode = false;
                // Leaving scan mode undoes each DataWedge step, then shows the keyboard for
                // typing.
                if (_dataWedgeScanner is object && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();
                    batchSearchEntry.IsReadOnly = false;
                }

                batchSearchEntry.ShowKeyboard();
            }
        }

        private void batchSearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Submission is a trailing newline. For "ABC" followed by a newline, Remove(Length -
            // 1) strips that one character and AddScannedItem receives "ABC".
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                var textLast = e.NewTextValue.Last().ToString();
                if (textLast == Environment.NewLine)
                    (BindingContext as ViewModels.ListDetailViewModel).AddScannedItem(e.NewTextValue.Remove(e.NewTextValue.Length - 1));
            }
            else if (!string.IsNullOrWhiteSpace(e.OldTextValue))
            {
                // When the text turns blank and the previous value ended in a newline, the entry
                // is focused again for the next item.
                var textLast = e.OldTextValue.Last().ToString();
                if (textLast == Environment.NewLine)
                    batchSearchEntry.Focus();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only on the first appearance, restores the saved tab, and only if it is not already
            // active, so its command does not run twice.
            if (_isFirstEntry)
            {
                var focusedTab = PreferencesHelpers.GetFocusedTabOnListDetail();
                if (focusedTab == ViewModels.ListDetailTab.Single.ToString() && !(BindingContext as ViewModels.ListDetailViewModel).IsSingleEntryAdd)
                    (BindingContext as ViewModels.ListDetailViewModel).ExecuteSingleEntrySelectedCommand();
                else if (focusedTab == ViewModels.ListDetailTab.Batch.ToString() && !(BindingContext as ViewModels.ListDetailViewModel).IsBatchEntryAdd)
                    (BindingContext as ViewModels.ListDetailViewModel).ExecuteBatchEntrySelectedCommand();
                else if (focusedTab == ViewModels.ListDetailTab.Camera.ToString() && !(BindingContext as ViewModels.ListDetailViewModel).IsCameraBatchAdd)
                    (BindingContext as ViewModels.ListDetailViewModel).ExecuteCameraBatchSelectedCommand();

                _isFirstEntry = false;
            }

            // Waits 500 ms on a background task, then returns to the main thread, because focus
            // and keyboard calls must run there.
            if ((BindingContext as ViewModels.ListDetailViewModel).IsBatchEntryAdd && isSearchBatch)
            {
                await Task.Run(async () =>
                {
                    await Task.Delay(500);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Keyboard focus is kept only if the default input method is Keyboard and
                        // the placeholder shows the entry is in keyboard mode. Otherwise scan mode
                        // is applied, as in the toggle handler.
                        if (PreferencesHelpers.GetDefaultInputMethod() == ViewModels.InputMethod.Keyboard.ToString() && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                        {
                            batchSearchEntry.ShowVirtualKeyboardOnFocus = true;
                            batchSearchEntry.Focus();
                        }
                        else
                        {
                            batchSearchEntry.HideKeyboard();
                            batchSearchEntry.Placeholder = App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() ? AppResources.WaitingForScan : AppResources.BatchScanItem;
                            keyboardScannerToggleButton.Text = "\uF11C";
                            (BindingContext as ViewModels.ListDetailViewModel).IsScanMode = true;
                            // Without DataWedge, the entry is still focused so input can reach it
                            // while the keyboard stays hidden.
                            if (_dataWedgeScanner is object && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();
                                batchSearchEntry.IsReadOnly = true;
                            }
                            else
                                batchSearchEntry.Focus();
                        }
                    });
                });
            }

            // Restarts camera analysis; OnDisappearing stops it and turns the flash off.
            if ((BindingContext as ViewModels.ListDetailViewModel).IsCameraBatchAdd)
                (BindingContext as ViewModels.ListDetailViewModel).IsBatchAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Hides the keyboard through the entry when its keyboard is visible, otherwise through
            // the platform IKeyboardHelper.
            if (batchSearchEntry.IsKeyboardVisible)
                batchSearchEntry.HideKeyboard();
            else
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            (BindingContext as ViewModels.ListDetailViewModel).IsBatchAnalyzing = false;
            (BindingContext as ViewModels.ListDetailViewModel).IsScannerFlashOn = false;

            // Suspends DataWedge so no scans are handled while the page is hidden. OnAppearing
            // resumes it only for a batch search.
            if (_dataWedgeScanner is object && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();
            }
        }

        private void batchSearchEntry_Focused(object sender, FocusEventArgs e)
        {
            // Pans the window while the batch entry has focus; the unfocus handler puts Resize
            // back.
            DependencyService.Get<IKeyboardHelper>().SetSoftInputMode(SoftInputMode.Pan);
        }

        private void batchSearchEntry_Unfocused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().SetSoftInputMode(SoftInputMode.Resize);
        }

        async void EmptyViewAddItemButton_Clicked(object sender, EventArgs e)
        {
            // Omits the item id that EditSelectedButton_Clicked passes, keeping only the list id.
            await Navigation.PushModalAsync(new ListItemAddPage((BindingContext as ViewModels.ListDetailViewModel).ListItems, listId: listId));
        }

        /// <summary>
        /// During a search the scanned data becomes the search text. Otherwise the scanner is
        /// suspended before the item is added, so a second scan cannot arrive while the first is
        /// being added.
        /// </summary>
        void DataWedgeScannedItem(DataWedgeScannedEventArgs args)
        {
            if ((BindingContext as ViewModels.ListDetailViewModel).IsSearch)
                (BindingContext as ViewModels.ListDetailViewModel).SearchText = args.Data;
            else
            {
                DataWedgeHelpers.SuspendScanner();
                (BindingContext as ViewModels.ListDetailViewModel).AddScannedItem(args.Data);
            }
        }
        #endregion
    }
}
