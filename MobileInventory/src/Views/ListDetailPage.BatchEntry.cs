/*
 * Handles the batch entry side of the list detail page. It fills the list with all items after two
 * confirmations, keeps the batch search entry ready for the next item after a pick or a completed
 * search, and loads list items behind a loading indicator when the page appears. It also binds a
 * ZXing camera scanner to view model properties by name. Every handler reaches the view model by
 * casting BindingContext to ListDetailViewModel, and shares the page fields isSearchBatch,
 * _acceptScannedBarcode and _dataWedgeScanner.
 */
using Microsoft.AppCenter.Crashes;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace MobileInventory.Views
{
    public partial class ListDetailPage : ContentPage
    {
        /// <summary>
        /// Declining the first prompt changes nothing. The second prompt picks the quantity: true
        /// takes it from stock, false sets it to zero.
        /// </summary>
        private async void SelectAllSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (await DisplayAlert(AppResources.ItemsToList, AppResources.ItemsToListDescription, AppResources.Yes, AppResources.No).ConfigureAwait(true))
            {
                //Get items
                if (await DisplayAlert(AppResources.SetQuantity, AppResources.SetQuantityFromStock, AppResources.Yes, AppResources.No).ConfigureAwait(true))
                {
                    //Set quantity based on Stock
                    (BindingContext as ListDetailViewModel).FillWithAllItems(true);
                }
                else
                    //Set Quantity to 0
                    (BindingContext as ListDetailViewModel).FillWithAllItems(false);
            }
        }

        /// <summary>
        /// Clearing SelectedItem lets the same database item be picked again, since
        /// SelectionChanged is raised only when the selection changes.
        /// </summary>
        private async void ItemsFromDbCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //
            itemsFromDbCollectionView.SelectedItem = null;
            // Scrolls the list items to the first row without animation, so the newest entry can
            // be seen. A group index of -1 means the list is not grouped.
            listItemsCollectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);
            //
            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd)
            {
                // Waits 50 ms, giving control back to the UI loop, before moving focus or resuming
                // the scanner.
                await Task.Delay(50).ConfigureAwait(true);
                //
                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge() && (BindingContext as ListDetailViewModel).IsScanMode)
                {
                    // On a Zebra device using DataWedge in scan mode, the hardware scanner
                    // supplies the next barcode. The entry becomes read-only so the on-screen
                    // keyboard is not used; otherwise the entry simply takes focus.
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                    //
                    batchSearchEntry.IsReadOnly = true;
                }
                else
                    batchSearchEntry.Focus();
                //Hide/show keyboard when searching
                if (isSearchBatch && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                    batchSearchEntry.ShowKeyboard();
            }
        }

        async void CreateListLimitAlert()
        {
            // App.ItemsLimit is placed into the message text. Confirming opens the purchase page
            // on the navigation stack.
            if (await DisplayAlert(AppResources.LimitedAccess, string.Format(AppResources.ListItemsLimitReachedText, App.ItemsLimit), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper()).ConfigureAwait(true))
                await Navigation.PushAsync(new PurchaseOptionsPage()).ConfigureAwait(true);
        }

        /// <summary>
        /// After a batch search is submitted, focus returns to the entry so more items can be
        /// entered in a row.
        /// </summary>
        async void BatchSearchEntry_Completed(object sender, EventArgs e)
        {
            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd)
            {
                await Task.Delay(50).ConfigureAwait(true);
                //
                batchSearchEntry.Focus();
                //Focus on item search (bacth entry) to allow more entering
                if (isSearchBatch && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                    batchSearchEntry.ShowKeyboard();
            }
        }

        async void ListDetailPage_Appearing(object sender, EventArgs e)
        {
            // The indicator is raised above the grid's other children for the whole load and
            // lowered once loading ends.
            mainGrid.RaiseChild(loadingItemsActivityIndicator);
            //
            (BindingContext as ListDetailViewModel).IsLoadingListItems = true;
            //
            await Task.Run(async () =>
            {
                // The background task at once returns to the main thread, so loading, filtering
                // and toolbar changes all run on the UI thread. The outer await keeps
                // IsLoadingListItems true until they finish.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // After loading and filtering, the filter icon uses the light font only when
                    // both filter fields have empty value lists. If FilterFields is null, null ==
                    // 0 is false, so the solid font is used. One open modal is popped if any is
                    // present.
                    await (BindingContext as ListDetailViewModel).LoadListItems().ConfigureAwait(true);
                    //
                    (BindingContext as ListDetailViewModel).ApplyFilters();
                    //
                    if ((BindingContext as ListDetailViewModel).FilterFields?[0]?.Value?.Count == 0 && (BindingContext as ListDetailViewModel).FilterFields?[1]?.Value?.Count == 0)
                        filterToolbarItem.FontFamily = (string)Application.Current.Resources["FontAwesomeLight"];
                    else
                        filterToolbarItem.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"];
                    //Hide/show keyboard when searching
                    if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd && isSearchBatch && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                        batchSearchEntry.ShowKeyboard();
                    //
                    if (Navigation.ModalStack.Count > 0)
                        await Navigation.PopModalAsync().ConfigureAwait(true);
                });
            }).ConfigureAwait(true);
            //
            (BindingContext as ListDetailViewModel).IsLoadingListItems = false;
            //
            mainGrid.LowerChild(loadingItemsActivityIndicator);
        }

        /// <summary>
        /// Entry based scanning
        /// </summary>
        ZXingScannerView scannerView;
        ZXingDefaultOverlay scannerViewOverlay;

        /// <summary>
        /// Each binding path names a property on the page's BindingContext. Result is two-way, so
        /// the view model can also write it back.
        /// </summary>
        void SetupZXingScanner()
        {
            // IsScanning turns the camera on or off, while IsAnalyzing controls whether frames are
            // decoded.
            scannerView.SetBinding(ZXingScannerView.IsScanningProperty, "IsBatchScanning");
            scannerView.SetBinding(ZXingScannerView.IsAnalyzingProperty, "IsBatchAnalyzing");
            scannerView.SetBinding(ZXingScannerView.ResultProperty, "BarcodeScanningResult", BindingMode.TwoWay);
            scannerView.SetBinding(ZXingScannerView.ScanResultCommandProperty, "BarcodeScannedCommand");
            scannerView.SetBinding(ZXingScannerView.IsTorchOnProperty, "IsScannerFlashOn");
            //
            scannerViewOverlay.TopText = "";
            // Both overlay texts are left empty and the flash button is shown. Half opacity keeps
            // the camera image visible beneath the overlay.
            scannerViewOverlay.BottomText = "";
            scannerViewOverlay.ShowFlashButton = true;
            scannerViewOverlay.Opacity = 0.5;
        }
    }
}
