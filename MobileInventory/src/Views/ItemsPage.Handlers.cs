/*
 * Handles the items page's toolbar, search and barcode scanning, empty-view buttons and appearing.
 * Start and end search are mirror images: the first slides the search frame in, saves the empty
 * view in emptyView and resumes the DataWedge scanner, and the second undoes each step. The camera
 * scan and EmptyViewAddItemButton set _shouldntReloadItems before another page covers this one, so
 * the next OnAppearing skips one reload. The isFromListDetail, isFromListDetailItemAdd and
 * isFromItemsCheck flags mark modal entry, where leaving calls CleanUp and pops the modal page.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Task = System.Threading.Tasks.Task;

namespace MobileInventory.Views
{
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// Opens the popup in select-all mode only when the number of selected entries in Items
        /// equals the ItemsList count, e.g. 5 selected of 5 gives true and 4 of 5 gives false.
        /// </summary>
        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            if (((ItemsViewModel)BindingContext).Items.Where(i=>i.IsSelected).Count() == ((ItemsViewModel)BindingContext).ItemsList.Count)
            {
                var selectAll = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.Item), true);
            }
            else
            {
                var selectAll = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.Item), true);
            }
        }

        private async void FilterToolbarItem_Clicked(object sender, EventArgs e)
        {
            // isNavigating blocks a second tap from pushing a second filter page while the first
            // push is awaited, and it is reset even when not all items are loaded.
            if (!isNavigating)
            {
                isNavigating = true;

                var page = BindingContext as ItemsViewModel;

                if (page.LoadedAllItems)
                {

                    page.SetInitialFilters();

                    // Keeps each distinct non-empty category once, sorted by name, e.g. "B", "A",
                    // "B", "" becomes "A", "B".
                    var categories = page.ItemsList.GroupBy(l => l.Category).Where(l => !string.IsNullOrEmpty(l.Key)).OrderBy(l => l.Key).Select(l => l.Key).ToList();

                    var tags = new List<string>();

                    // Tags come from comma-separated strings, with duplicates dropped in
                    // first-seen order, e.g. "red,blue" then "blue,green" gives red, blue, green.
                    // Nothing is trimmed, so " blue" and "blue" count as two tags. Items whose
                    // Tags is null add nothing.
                    foreach (var item in page.ItemsList)
                    {
                        var itemTags = new List<string>();

                        if (item.Tags != null)
                            itemTags = item.Tags.Split(',').ToList();
                        else
                            itemTags = null;

                        if (itemTags != null)
                        {
                            foreach (var itemTag in itemTags)
                            {
                                if (!tags.Contains(itemTag))
                                    tags.Add(itemTag);
                            }
                        }
                    }

                    await Navigation.PushModalAsync(new ItemsFiltersPage(page.SortFields, page.SortOrders, page.FilterFields, categories, tags));
                }

                isNavigating = false;
            }
        }

        private async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ItemsViewModel).LoadedAllItems)
            {
                mainGrid.RaiseChild(searchFrame);
                // On first use the frame sits at 0, so it is parked one pixel past the page's
                // right edge and can slide in from there.
                if (searchFrame.TranslationX == 0) searchFrame.TranslationX = this.Width + 1;
                (BindingContext as ItemsViewModel).IsSearch = true;

                // Both 300 ms animations run together: the navigation grid moves up out of view
                // while the search frame slides to 0.
                await Task.WhenAll(
                    navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                    searchFrame.TranslateTo(0, 0, 300, Easing.Linear)
                );
                searchEntry.Focus();

                // The current empty view is saved here so EndSearchButton_Clicked can put it back
                // after showing the search-specific message.
                emptyView = itemsCollectionView.EmptyView;
                itemsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, $"{AppResources.Item}");

                Shell.SetTabBarIsVisible(this, false);


                // The same three-part check (scanner present, Zebra device, DataWedge preference
                // on) guards every scanner suspend and resume in this class.
                if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    Helpers.Classes.DataWedgeHelpers.ResumeScanner();
                }
            }
        }

        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            // Reverses StartSearchButton_Clicked: it slides the frame back past the right edge,
            // clears the search, restores the saved empty view, lowers the frame and shows the tab
            // bar again.
            searchEntry.Unfocus();

            await Task.WhenAll(
                searchFrame.TranslateTo(this.Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
            );

            (BindingContext as ItemsViewModel).IsSearch = false;
            (BindingContext as ItemsViewModel).SearchText = null;
            itemsCollectionView.EmptyView = emptyView;
            mainGrid.LowerChild(searchFrame);
            Shell.SetTabBarIsVisible(this, true);

            if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                Helpers.Classes.DataWedgeHelpers.SuspendScanner();
            }

            // When the page was opened modally from a list detail, an item add or an items check,
            // ending the search also closes the page.
            if (isFromListDetail || isFromListDetailItemAdd || isFromItemsCheck)
            {
                CleanUp();
                await Navigation.PopModalAsync();
            }
        }

        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as ItemsViewModel).SearchText = null;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // In modal entry the back button closes the page, and otherwise it opens the shell
            // flyout menu.
            if (isFromListDetailItemAdd || isFromItemsCheck || isFromListDetail)
            {
                CleanUp();
                this.Navigation.PopModalAsync();
            }
            else
            {
                Shell.Current.FlyoutIsPresented = true;
            }
        }

        private async void SearchByCameraButton_Clicked(object sender, EventArgs e)
        {
            // Camera and flashlight permissions are each requested only when their check is not
            // already Granted, and scanning goes ahead only if both end up granted.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Camera>();

            var torchStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();

            if (torchStatus != PermissionStatus.Granted)
                torchStatus = await Permissions.RequestAsync<Permissions.Flashlight>();


            if (status == PermissionStatus.Granted && torchStatus == PermissionStatus.Granted)
            {
                // The hardware scanner is paused during the camera scan so it cannot also write
                // into the search text.
                if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    Helpers.Classes.DataWedgeHelpers.SuspendScanner();
                }

                string result = await DependencyService.Get<Services.ICustomBarcodeScanner>().Scan();

                // A null result means no barcode was returned, and then the search text is left
                // alone.
                if (result != null)
                {
                    // The scanner page covers this one, so this stops the OnAppearing that follows
                    // from reloading the list.
                    _shouldntReloadItems = true;

                    // Removes GetBarcodeEndTrimBy characters from the end, e.g. "12345X" with trim
                    // 1 gives "12345", and a trim equal to the length gives "". A trim longer than
                    // the barcode shows a toast on the main thread instead.
                    if (Helpers.Classes.PreferencesHelpers.GetBarcodeEndTrimBy() <= result.Length)
                    {
                        (BindingContext as ItemsViewModel).IsCameraSearch = true;
                        (BindingContext as ItemsViewModel).SearchText = result.Substring(0, result.Length - Helpers.Classes.PreferencesHelpers.GetBarcodeEndTrimBy());
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<Services.IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode);
                        });
                    }
                }

                // if not scanning from another source, resume after taking a picture
                if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
                {
                    // The scanner is resumed after a 50 ms pause once the camera scan is finished.
                    await Task.Delay(50);
                    _acceptScannedBarcode = true;
                    Helpers.Classes.DataWedgeHelpers.ResumeScanner();
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        private async void EmptyViewAddItemButton_Clicked(object sender, EventArgs e)
        {
            // IsBusy keeps repeated taps from opening several add pages, and it is cleared on both
            // the limit path and the normal path.
            if ((BindingContext as ItemsViewModel).IsBusy) return;
            (BindingContext as ItemsViewModel).IsBusy = true;

            if (App.IsLimited)
            {
                // In limited mode the add is refused once ItemsList holds App.ItemsLimit items or
                // more, with an offer to buy a license. If ItemsList is null the comparison is
                // false and the add goes ahead.
                if ((BindingContext as ItemsViewModel).ItemsList?.Count >= App.ItemsLimit)
                {
                    if (await DisplayAlert(AppResources.LimitedAccess, string.Format(AppResources.ItemsLimitReachedText, App.ItemsLimit), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper()))
                    {
                        await Navigation.PushAsync(new PurchaseOptionsPage());
                    }

                    (BindingContext as ItemsViewModel).IsBusy = false;

                    return;
                }
            }

            _shouldntReloadItems = true;
            // The add page receives the page's ItemsList and custom fields, and
            // _shouldntReloadItems, set just above, keeps the list from reloading on return.
            await Navigation.PushModalAsync(new ItemAddPage((BindingContext as ItemsViewModel).ItemsList, (BindingContext as ItemsViewModel).ItemCustomFields));

            (BindingContext as ItemsViewModel).IsBusy = false;
        }


        private async void EmptyViewImportButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from opening the import page is shown in an error alert.
                if ((BindingContext as ItemsViewModel).IsBusy) return;
                (BindingContext as ItemsViewModel).IsBusy = true;

                await Navigation.PushAsync(new ImportDataPage());

                (BindingContext as ItemsViewModel).IsBusy = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // On iOS the status bar is recolored from the PrimaryColor resource after a 100 ms
            // delay.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(100);
                Xamarin.Forms.DependencyService.Get<Services.ISystemColorChanger>().ChangeStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            }

            // A selection still active when the page reappears is ended.
            if ((BindingContext as ItemsViewModel).IsSelection)
            {
                (BindingContext as ItemsViewModel).ExecuteEndSelectionCommand();
            }

            // _shouldntReloadItems works once: when it is set, this appearance skips the card
            // layout load and refresh and then clears it.
            if (!_shouldntReloadItems)
            {
                await (BindingContext as ItemsViewModel).LoadItemsCardFieldsCustomLayout();

                (BindingContext as ItemsViewModel).IsRefreshingItems = true;
            }
            else _shouldntReloadItems = false;

            // The preference holds the search fields as one comma-separated string, e.g.
            // "Name,Barcode" becomes two entries.
            var keyboardFields = Helpers.Classes.PreferencesHelpers.GetKeyboardSearchByFields();
            (BindingContext as ItemsViewModel).KeyboardSearchByFields = keyboardFields.Split(',').ToList();

            // A search still open on return gets keyboard focus back after a 250 ms delay.
            if ((BindingContext as ItemsViewModel).IsSearch)
            {
                await Task.Delay(250);
                searchEntry.Focus();
            }
        }

        private async void MoreOptionsButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ItemsViewModel).LoadedAllItems)
            {
                await Navigation.PushPopupAsync(new ItemsOptionsPopupPage(), true);
            }
        }

        /// <summary>
        /// Uses the same end-trim rule as the camera scan. Unlike the camera path, it leaves
        /// IsCameraSearch unchanged.
        /// </summary>
        private void DataWedgeScannedItem(Models.DataWedgeScannedEventArgs args)
        {
            if (Helpers.Classes.PreferencesHelpers.GetBarcodeEndTrimBy() <= args.Data.Length)
            {
                (BindingContext as ItemsViewModel).SearchText = args.Data.Substring(0, args.Data.Length - Helpers.Classes.PreferencesHelpers.GetBarcodeEndTrimBy());
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<Services.IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode);
                });
            }
        }

    }
}
