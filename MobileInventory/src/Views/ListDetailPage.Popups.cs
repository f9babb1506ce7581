/*
 * Switches the list detail page into batch entry, opens the camera barcode scanner and closes item
 * popups, restoring input focus or scanning state afterwards so the next item can be entered. The
 * methods share page fields (isSearchBatch, isNavigating, _acceptScannedBarcode,
 * isAutoSaveOptionsPopupOpen) and view model flags (IsBatchEntryAdd, IsCameraBatchAdd,
 * IsBatchAnalyzing). When DataWedge is in use on a Zebra device, hardware scanning is resumed when
 * batch search opens and suspended before the camera scanner opens. Modal page pushes are guarded
 * by isNavigating, so taps that arrive while a push is awaited are ignored.
 */
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static MobileInventory.Helpers.Classes.PreferencesHelpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using MySqlConnector;
using Npgsql;
using Syncfusion.Licensing;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfListView.XForms;
using Syncfusion.XlsIO;
using ZXing;
using ZXing.Net.Mobile.Forms;
namespace MobileInventory.Views
{
    public partial class ListDetailPage : ContentPage
    {
        /// <summary>
        /// The argument sets where the list slides in from: true starts it 56 units above its
        /// place, false 56 units below, and the list then animates back to 0 over 300 ms.
        /// </summary>
        private async void Grid_Swiped(bool tabBeforeChangeSingleEntry)
        {
            // Raising mockTabGrid first and batchEntryFrame second leaves the batch entry frame on
            // top of the grid's other children.
            mainGrid.RaiseChild(mockTabGrid);
            mainGrid.RaiseChild(batchEntryFrame);

            if (tabBeforeChangeSingleEntry == true)
                await listItemsCollectionView.TranslateTo(0, -56, 1);
            else
                await listItemsCollectionView.TranslateTo(0, 56, 1);

            await listItemsCollectionView.TranslateTo(0, 0, 300);

            // Input is set up only for batch entry in search mode. With the keyboard preference,
            // the soft keyboard is shown. Otherwise the page switches to scan mode.
            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd)
            {
                if (isSearchBatch)
                {
                    if (Helpers.Classes.PreferencesHelpers.GetDefaultInputMethod() == InputMethod.Keyboard.ToString())
                    {
                        batchSearchEntry.ShowVirtualKeyboardOnFocus = true;
                        batchSearchEntry.Focus();
                    }
                    else
                    {
                        batchSearchEntry.Placeholder = App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge() ? AppResources.WaitingForScan : AppResources.BatchScanItem;
                        keyboardScannerToggleButton.Text = "\uF11C";
                        (BindingContext as ListDetailViewModel).IsScanMode = true;

                        // With DataWedge, barcodes come from the hardware scanner. The entry is
                        // made read-only instead of focused, and _acceptScannedBarcode lets
                        // incoming scans be used.
                        if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
                        {
                            _acceptScannedBarcode = true;
                            DataWedgeHelpers.ResumeScanner();
                            batchSearchEntry.IsReadOnly = true;
                        }
                        else
                        {
                            batchSearchEntry.Focus();
                        }
                    }
                }
            }
            var heightDifferentiator = 112;
            // Pixel height divided by density gives device-independent units. For example, 2400 px
            // at density 3 gives 800. Subtracting 112 leaves 688, and 35% of that is about 240.8.
            var deviceHeight = DeviceDisplay.MainDisplayInfo.Height / (DeviceDisplay.MainDisplayInfo.Density); // Dimensions Info

            itemsFromDbCollectionView.HeightRequest = (deviceHeight - heightDifferentiator) * 0.35; // Items from Dictionary (Adding items)
        }

        private async void OpenCloseBatchAddPopup()
        {
            // Hardware scanning is suspended and scans are rejected before the camera scanner
            // takes over.
            if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();
            }

            // Both camera and flashlight permissions must end up granted. If either is refused,
            // only the error alert is shown and no scanner opens.
            PermissionStatus statusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (statusCamera != PermissionStatus.Granted)
            {
                statusCamera = await Permissions.RequestAsync<Permissions.Camera>();
            }

            PermissionStatus statusFlashlight = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (statusFlashlight != PermissionStatus.Granted)
            {
                statusFlashlight = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (statusCamera == PermissionStatus.Granted && statusFlashlight == PermissionStatus.Granted)
            {
                // The scanner and its overlay are built once and kept in fields, so later calls
                // reuse them. The loading indicator is hidden once they are added.
                if (scannerView == null)
                {
                    scannerView = new ZXingScannerView();

                    scannerViewOverlay = new ZXingDefaultOverlay();
                    SetupZXingScanner();

                    await Task.Run(() =>
                    {
                        // The flash button toggles scannerView.IsAnalyzing, but only while the
                        // view model's IsBatchAnalyzing is true.
                        scannerViewOverlay.FlashButtonClicked += (s, e) =>
                        {
                            if ((BindingContext as ListDetailViewModel).IsBatchAnalyzing)
                                scannerView.IsAnalyzing = !scannerView.IsAnalyzing;
                        };
                    });

                    scannerGridLoadingAI.IsRunning = false;
                    scannerGridLoadingAI.IsVisible = false;

                    scannerGrid.Children.Add(scannerView);
                    scannerGrid.Children.Add(scannerViewOverlay);

                    var heightDifferentiator = 112;
                    var deviceHeight = DeviceDisplay.MainDisplayInfo.Height / (DeviceDisplay.MainDisplayInfo.Density); // Dimensions Info
                    // This uses the same height math as in Grid_Swiped, with 40%: 688 × 0.4 =
                    // 275.2 units.
                    scannerGrid.HeightRequest = (deviceHeight - heightDifferentiator) * 0.4;
                }

                // The entry's own HideKeyboard is used when its keyboard is visible. Otherwise the
                // platform IKeyboardHelper service is asked to hide it.
                if (batchSearchEntry.IsKeyboardVisible)
                    batchSearchEntry.HideKeyboard();
                else
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                // Raising scannerGrid last puts the camera view above the mock tab grid.
                mainGrid.RaiseChild(mockTabGrid);
                mainGrid.RaiseChild(scannerGrid);

                // The list starts 56 units up and slides back into place over 300 ms.
                await listItemsCollectionView.TranslateTo(0, -56, 1);
                await listItemsCollectionView.TranslateTo(0, 0, 300);

                (BindingContext as ListDetailViewModel).IsBatchScanning = true;
                (BindingContext as ListDetailViewModel).IsBatchAnalyzing = true;
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        private async void OpenAddItemsPopup(object sender, EventArgs e)
        {
            if (isNavigating == false)
            {
                isNavigating = true;
                // Passes null where OpenEditItemPage passes the tapped item's ListItemId.
                // isNavigating is cleared only after the push completes.
                await Navigation.PushModalAsync(new ListItemAddPage((BindingContext as ListDetailViewModel).ListItems, null, listId));
                isNavigating = false;
            }
        }

        private async void ItemClosePopup_Tapped(object sender, EventArgs e)
        {
            // Pops only when the popup stack holds at least one popup.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await Navigation.PopPopupAsync(animate: true);

            isAutoSaveOptionsPopupOpen = false;

            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd && isSearchBatch)
            {
                batchSearchEntry.Focus();
                // The keyboard is reopened only when the placeholder is the search one. In scan
                // mode the placeholder is WaitingForScan or BatchScanItem.
                if (batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                {
                    batchSearchEntry.ShowKeyboard();
                }
            }

            // In camera batch mode, barcode analysis resumes once the popup is gone.
            if ((BindingContext as ListDetailViewModel).IsCameraBatchAdd)
            {
                (BindingContext as ListDetailViewModel).IsBatchAnalyzing = true;
            }
        }

        /// <summary>
        /// Saves the item held in newItemBeforeSaveConfirmationBarcode, then follows the same
        /// closing steps as ItemClosePopup_Tapped.
        /// </summary>
        private async void SaveBarcodeBeofreAddConfirmationYes_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ListDetailViewModel).SaveNewItem(newItemBeforeSaveConfirmationBarcode);

            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await Navigation.PopPopupAsync(animate: true);

            isAutoSaveOptionsPopupOpen = false;

            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd && isSearchBatch)
            {
                batchSearchEntry.Focus();
                if (batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
                {
                    batchSearchEntry.ShowKeyboard();
                }
            }

            if ((BindingContext as ListDetailViewModel).IsCameraBatchAdd)
            {
                (BindingContext as ListDetailViewModel).IsBatchAnalyzing = true;
            }
        }

        /// <summary>
        /// Both totals are recomputed from ListItemsList before closing. For example, an item with
        /// quantity 2 at price 3 and one with quantity 1 at price 5 give ItemsQuantity 3 and
        /// ItemsTotal 11.
        /// </summary>
        private async void UpdateTotalsAndClosePopup()
        {
            (BindingContext as ListDetailViewModel).ItemsQuantity = (BindingContext as ListDetailViewModel).ListItemsList.Sum(l => l.Quantity);
            (BindingContext as ListDetailViewModel).ItemsTotal = (BindingContext as ListDetailViewModel).ListItemsList.Sum(l => l.Price * l.Quantity);

            await Navigation.PopPopupAsync(animate: true);

            // Focus and the keyboard return only in batch search mode with the search placeholder,
            // so scan mode stays keyboard-free.
            if ((BindingContext as ListDetailViewModel).IsBatchEntryAdd && isSearchBatch && batchSearchEntry.Placeholder == AppResources.BatchSearchItem)
            {
                batchSearchEntry.Focus();
                batchSearchEntry.ShowKeyboard();
            }
        }

        private async void OpenEditItemPage(ListItemDisplay tappedItem)
        {
            if (isNavigating == false)
            {
                isNavigating = true;
                // Opens the same page as OpenAddItemsPopup, but with the tapped item's ListItemId,
                // under the same isNavigating guard.
                await Navigation.PushModalAsync(new ListItemAddPage((BindingContext as ListDetailViewModel).ListItems, tappedItem.ListItemId, listId));
                isNavigating = false;
            }
        }
    }
}
