/*
 * Handles the lifecycle and input events of the item-add page: it removes its MessagingCenter
 * subscriptions and DataWedge handler, routes hardware and camera scans to whichever field should
 * receive them, and switches the batch search field between keyboard and scan mode. OnAppearing
 * sets the iOS status bar colour and pops to root when IsItemNull is set. Unless the page is
 * returning from the measurement-unit picker (isFromSelect), it then waits 500 ms and either
 * prepares searchEntry or calls FocusFieldSelectedToBeFocusedOnNewListItem. Shared flags tie the
 * handlers together: _acceptScannedBarcode gates hardware scans and moves in step with
 * DataWedgeHelpers.ResumeScanner and SuspendScanner, _customEntryFocused and
 * _focusedCustomEntryIndex track the focused custom entry, and isNavigation blocks overlapping
 * modal pushes.
 */
using MobileInventory.Helpers.Classes;
using MobileInventory.Helpers.Controls;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ListItemAddPage : ContentPage
    {
        /// <summary>
        /// Unsubscribe only matches a subscription with the same sender type, argument type and
        /// message name, so "ReenableDataWedgeScanner" is removed twice, once for each sender type.
        /// OnBackButtonPressed calls this; otherwise the subscriptions stay registered for this
        /// page instance.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListItemAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "PopItemAddPage");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "PushCustomFieldAddPage");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "FocusFirstCustomField");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "NoItem");
            MessagingCenter.Unsubscribe<ListItemAddViewModel, string>(this, "OpenItemAutoSaveOptionPopupItemAdd");
            MessagingCenter.Unsubscribe<ListItemAddViewModel, string>(this, "OpenItemAutoSaveOptionPopupItemAddSaveNew");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedItemAdd");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "SelectFirstItemFromDbItemAdd");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "ReinitializeEntries");
            MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected");
            MessagingCenter.Unsubscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected");
            MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitSelected");
            MessagingCenter.Unsubscribe<ItemsViewModel, ItemDisplay>(this, "ListDetailItemSelectedItemAdd");
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemAdd");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "OpenCameraSearch");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "FocusSearchEntry");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableDataWedgeScanner");
            MessagingCenter.Unsubscribe<ListItemAddViewModel>(this, "ReenableDataWedgeScanner");
            MessagingCenter.Unsubscribe<Calculator, double>(this, "CalculatorResult");

            // The scanner field can be null, so the scan handler is detached only when a scanner
            // exists.
            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }

            // Forces a garbage collection once the subscriptions and the scan handler have been
            // released.
            GC.Collect();
        }

        /// <summary>
        /// Routes one hardware scan by focus, first match wins: barcodeEntry, then codeEntry, then
        /// the focused custom entry, else a batch item lookup. Example: with codeEntry focused,
        /// scanning "A12" sets codeEntry.Text to "A12" and nothing else changes.
        /// </summary>
        private void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {
            // While _acceptScannedBarcode is false the scan is dropped without any feedback;
            // OnAppearing, ToogleInputMethod and MyEntry_Focused in edit mode are the places here
            // that set it true.
            if (_acceptScannedBarcode)
            {
                if (barcodeEntry != null && barcodeEntry.IsFocused)
                {
                    barcodeEntry.Text = data.Data;
                }
                else if (codeEntry != null && codeEntry.IsFocused)
                {
                    codeEntry.Text = data.Data;
                }
                else if (_customEntryFocused)
                {
                    // Custom entries are found by ListIndex, using the index that MyEntry_Focused
                    // stored when the entry gained focus.
                    MyEntries.Where(m => m.ListIndex == _focusedCustomEntryIndex).FirstOrDefault().Text = data.Data;
                }
                else
                {
                    // With no field focused, the scan counts as a batch item; DataWedgeScannedItem
                    // suspends the scanner before passing the data on.
                    DataWedgeScannedItem(data);
                }
            }
        }

        /// <summary>
        /// Converts the screen height from pixels to device-independent units, then sizes the list
        /// to 40% of what remains after 112 units. Example: 2400 px at density 3 gives 800, and
        /// (800 - 112) * 0.4 = 275.2.
        /// </summary>
        private void InitializeEntries()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var screenHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;

            itemsFromDbCollectionView.HeightRequest = (screenHeight - 112) * 0.4;
        }

        /// <summary>
        /// Subscriptions are released before the base class handles the back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Runs on every appearance, including when a modal page closes. The method is async void,
        /// so the steps after each await run later and callers do not wait for them.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if(Device.RuntimePlatform == "iOS")
            {
                // Ensure iOS path to have a delay as coming from top page (inventory list)
                // the Top Page does this on appearing after 100 ms. so we need to delay this too
                // otherwise it stays Primary
                await Task.Delay(100);
                // Uses the PrimaryColor entry from the application resources, cast to Color.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }

            // After popping to root and showing the alert, execution still continues with the
            // focus logic below.
            if (IsItemNull)
            {
                await Shell.Current.Navigation.PopToRootAsync();
                await DisplayAlert(AppResources.Error, AppResources.NoItem, AppResources.OK);
            }

            // isFromSelect is set only by the measurement-unit tap, so returning from that picker
            // skips the focus routine once.
            if (!isFromSelect)
            {
                if(listItemId == null)
                {
                    // The 500 ms wait runs off the UI thread, and the control changes are
                    // marshalled back with BeginInvokeOnMainThread.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(500);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Keyboard mode is kept only if the stored default is Keyboard and the
                            // placeholder is still BatchSearchItem, which is the placeholder
                            // ToogleInputMethod sets for keyboard mode.
                            if (
                                PreferencesHelpers.GetDefaultInputMethod() == InputMethod.Keyboard.ToString() &&
                                searchEntry.Placeholder == AppResources.BatchSearchItem
                            )
                            {
                                searchEntry.ShowVirtualKeyboardOnFocus = true;
                                searchEntry.Focus();
                            }
                            else
                            {
                                // Otherwise the page enters scan mode with the same placeholder,
                                // glyph and IsScanMode changes as the scan branch of
                                // ToogleInputMethod.
                                searchEntry.Placeholder = (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge()) ?
                                AppResources.WaitingForScan : AppResources.BatchScanItem;

                                keyboardScannerToggleButton.Text = "\uF11C";
                                (BindingContext as ListItemAddViewModel).IsScanMode = true;

                                // On a Zebra device using DataWedge, scans arrive through
                                // HandleOnScanDataCollected, so the entry is made read-only. On
                                // other devices it gets focus so that text typed in by a scanner
                                // reaches searchEntry_TextChanged.
                                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                                {
                                    _acceptScannedBarcode = true;
                                    DataWedgeHelpers.ResumeScanner();
                                    searchEntry.IsReadOnly = true;
                                }
                                else
                                {
                                    searchEntry.Focus();
                                }
                            }
                        });
                    });
                }
                else
                {
                    // When listItemId is set, only the delayed focus of the configured field runs.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(500);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FocusFieldSelectedToBeFocusedOnNewListItem();
                        });
                    });
                }
            }
            else
            {
                // Reset here so the next appearance runs the focus routine again.
                isFromSelect = false;
            }
            // The custom card layout is reloaded on every appearance, after the focus work has
            // been scheduled.
            await (BindingContext as ListItemAddViewModel).LoadItemsCardFieldsCustomLayout();
        }

        /// <summary>
        /// Hides the keyboard through the entry when the keyboard service reports it visible,
        /// otherwise through IKeyboardHelper. It also suspends DataWedge and stops accepting scans
        /// so the hidden page ignores them. Only OnAppearing's scan branch turns scanning back on.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_softwarekeyboardservice.IsKeyboardVisible)
            {
                searchEntry.HideKeyboard();
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }

            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();
            }
        }

        /// <summary>
        /// The clear button appears on focus only when the editor already has text.
        /// </summary>
        private void noteEntry_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty((sender as Editor).Text))
            {
                noteEntryClearButton.IsVisible = true;
            }
        }

        /// <summary>
        /// The clear button is hidden whenever the editor loses focus.
        /// </summary>
        private void noteEntry_Unfocused(object sender, FocusEventArgs e)
        {
            noteEntryClearButton.IsVisible = false;
        }

        /// <summary>
        /// Text made only of whitespace hides the button here, while noteEntry_Focused checks only
        /// for empty text.
        /// </summary>
        private void noteEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                noteEntryClearButton.IsVisible = true;
            }
            else
            {
                noteEntryClearButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Emptying the text fires noteEntry_TextChanged, which hides the button. The refocus then
        /// finds empty text, so the button stays hidden.
        /// </summary>
        private void noteEntryClearButton_Clicked(object sender, EventArgs e)
        {
            noteEntry.Text = "";
            noteEntry.Focus();
        }

        /// <summary>
        /// Focus is tracked only while DataWedge is in use; in edit mode the scanner is also
        /// resumed so that a scan fills this entry through HandleOnScanDataCollected.
        /// </summary>
        private void MyEntry_Focused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                if ((BindingContext as ListItemAddViewModel).IsEdit)
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                }

                _customEntryFocused = true;
                _focusedCustomEntryIndex = (sender as MyEntry).ListIndex;
            }
        }

        /// <summary>
        /// Clears the tracked focus (index back to 0) and, in edit mode, suspends the scanner
        /// again, which mirrors MyEntry_Focused.
        /// </summary>
        private void MyEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                if ((BindingContext as ListItemAddViewModel).IsEdit)
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();

                }

                _customEntryFocused = false;
                _focusedCustomEntryIndex = 0;
            }
        }

        /// <summary>
        /// A camera scan for a custom field needs both Camera and Flashlight permissions; a missing
        /// one is requested, and either refusal leads to the error alert. A null result leaves the
        /// entry unchanged, and unlike OpenBarcodeScanner no end trimming is applied here.
        /// </summary>
        async void MySfButton_Clicked(object sender, EventArgs e)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }


            PermissionStatus status2 = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (status2 != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status2 = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (status == PermissionStatus.Granted && status2 == PermissionStatus.Granted)
            {
                string result = await DependencyService.Get<ICustomBarcodeScanner>().Scan();
                if (result != null)
                {
                    var s = (sender as MySfButton);
                    // The button and the entry are paired through a shared ListIndex, so the
                    // result goes to the entry with the same index as the tapped button.
                    MySfButton mySfButton = MySfButtons.Where(m => m.ListIndex == s.ListIndex).FirstOrDefault();
                    MyEntry myEntry = MyEntries.Where(m => m.ListIndex == mySfButton.ListIndex).FirstOrDefault();
                    myEntry.Text = result;
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// A scanner that types into the field ends its data with a suffix. When the last character
        /// equals Environment.NewLine, the text without that character goes to AddScannedItem.
        /// Example: "4006381333931\n" adds "4006381333931".
        /// </summary>
        private void searchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // check if the scanner suffix has been added

            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                string trailingSuffix = e.NewTextValue.Last().ToString();
                if (trailingSuffix == Environment.NewLine)
                {
                    (BindingContext as ListItemAddViewModel).AddScannedItem(e.NewTextValue.Remove(e.NewTextValue.Length - 1));
                }
            }
            else if (!string.IsNullOrWhiteSpace(e.OldTextValue))
            {
                // When the text has just been cleared and the previous value ended with the
                // suffix, searchEntry gets focus back for the next scan.
                string trailingSuffix = e.OldTextValue.Last().ToString();

                // Scanner suffix has been added, refocus searchEntry for next scan
                if (trailingSuffix == Environment.NewLine)
                {
                    searchEntry.Focus();
                }
            }
        }

        private void keyboardScannerToggleButton_Clicked(object sender, EventArgs e)
        {
            ToogleInputMethod();
        }

        /// <summary>
        /// Flips IsScanMode. Scan mode turns off the virtual keyboard and, with DataWedge, resumes
        /// the scanner and makes the entry read-only. Keyboard mode reverses each step and sets the
        /// BatchSearchItem placeholder that OnAppearing checks.
        /// </summary>
        private void ToogleInputMethod()
        {
            if (!(BindingContext as ListItemAddViewModel).IsScanMode)
            {
                // Turn on scanner mode

                searchEntry.ShowVirtualKeyboardOnFocus = false;

                searchEntry.Placeholder = (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge()) ?
                    AppResources.WaitingForScan : AppResources.BatchScanItem;

                keyboardScannerToggleButton.Text = "\uF11C";
                (BindingContext as ListItemAddViewModel).IsScanMode = true;

                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    DataWedgeHelpers.ResumeScanner();
                    searchEntry.IsReadOnly = true;
                }

                // Without DataWedge the entry stays editable in scan mode, so scanner text can
                // still be typed into it while the soft keyboard is hidden.
                searchEntry.HideKeyboard();
            }
            else
            {
                // Turn in keyboard mode

                searchEntry.ShowVirtualKeyboardOnFocus = true;

                searchEntry.Placeholder = AppResources.BatchSearchItem;

                keyboardScannerToggleButton.Text = "\uF02A";
                (BindingContext as ListItemAddViewModel).IsScanMode = false;

                if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = false;
                    DataWedgeHelpers.SuspendScanner();
                    searchEntry.IsReadOnly = false;
                }

                searchEntry.ShowKeyboard();
            }
        }

        /// <summary>
        /// Clearing the batch search also resets the GTIN-14 flag on the view model.
        /// </summary>
        private void ClearBatchSearchButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ListItemAddViewModel).SearchText = null;
            (BindingContext as ListItemAddViewModel).IsGtin14Barcode = false;
        }

        /// <summary>
        /// isNavigation ignores repeated taps while a push is running; it is cleared once
        /// PushModalAsync completes, not when the modal page closes.
        /// </summary>
        private async void SearchInNewPageButton_Clicked(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                if (_softwarekeyboardservice.IsKeyboardVisible)
                {
                    searchEntry.HideKeyboard();
                }
                else
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                }

                // The keyboard is hidden before the modal ItemsPage is pushed.
                await Navigation.PushModalAsync(new ItemsPage(false, true, false));
                isNavigation = false;
            }
        }

        /// <summary>
        /// Pan shifts the page instead of resizing it while the search entry has focus; losing
        /// focus restores Resize.
        /// </summary>
        private void searchEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().SetSoftInputMode(SoftInputMode.Pan);
        }

        private void searchEntry_Unfocused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().SetSoftInputMode(SoftInputMode.Resize);
        }

        private void CameraBatchSearchButton_Clicked(object sender, EventArgs e)
        {
            OpenBarcodeScanner();
        }

       /// <summary>
       /// Trims GetBarcodeEndTrimBy characters from the end of the camera result before adding it
       /// as a batch item. Example: trim 1 on "12345X" adds "12345"; trim 6 on the same six
       /// characters adds an empty string; trim 7 shows a toast and adds nothing.
       /// </summary>
       private async void OpenBarcodeScanner()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }


            PermissionStatus status2 = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (status2 != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status2 = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (status == PermissionStatus.Granted && status2 == PermissionStatus.Granted)
            {
                string result = await DependencyService.Get<ICustomBarcodeScanner>().Scan();
                if (result != null)
                {
                    if(PreferencesHelpers.GetBarcodeEndTrimBy() <= result.Length)
                    {
                        (BindingContext as ListItemAddViewModel).AddScannedItem(result.Substring(0, result.Length - PreferencesHelpers.GetBarcodeEndTrimBy()));
                    }
                    else
                    {
                        // The toast is shown on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode);
                        });
                    }
                    
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// The picker receives a one-element list holding the current category, or an empty list
        /// when that category has no CategoryId.
        /// </summary>
        private async void CategorySelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                if (!(BindingContext as ListItemAddViewModel).SelectedCategory.CategoryId.HasValue)
                {
                    await Navigation.PushModalAsync(new CategorySelectPage(new List<CategoryDisplay>(), null)); ;
                }
                else
                {
                    await Navigation.PushModalAsync(new CategorySelectPage(new List<CategoryDisplay>() { (BindingContext as ListItemAddViewModel).SelectedCategory }, null));
                }

                // Unlike the measurement-unit tap, this handler leaves isFromSelect unchanged, so
                // returning from the category picker runs OnAppearing's focus routine again.
                isNavigation = false;

            }
        }

        private async void TagsSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                // The current SelectedTags collection is passed to the tag picker.
                await Navigation.PushModalAsync(new TagSelectPage((BindingContext as ListItemAddViewModel).SelectedTags, null));

                isNavigation = false;
            }
        }

        private async void MeasurementUnitSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                await Navigation.PushModalAsync(new MeasurementUnitsPage((BindingContext as ListItemAddViewModel).SelectedMeasurementUnit, true));

                isNavigation = false;
                // Set once the push completes, so the OnAppearing that follows the picker's close
                // skips the focus routine and resets the flag.
                isFromSelect = true;
            }
        }


        /// <summary>
        /// The scanner is suspended before the view model receives the data, so no more hardware
        /// scans arrive until something resumes it.
        /// </summary>
        private void DataWedgeScannedItem(DataWedgeScannedEventArgs args)
        {
            DataWedgeHelpers.SuspendScanner();

            (BindingContext as ListItemAddViewModel).AddScannedItem(args.Data);
        }

        /// <summary>
        /// Fills barcodeEntry from the camera, trimming the end in the same way as
        /// OpenBarcodeScanner, including the toast when the trim is longer than the result.
        /// </summary>
        async private void cameraBarcodeEntryButton_Clicked(object sender, System.EventArgs e)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }


            PermissionStatus status2 = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (status2 != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status2 = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (status == PermissionStatus.Granted && status2 == PermissionStatus.Granted)
            {
                string result = await DependencyService.Get<ICustomBarcodeScanner>().Scan();
                if (result != null)
                {
                    if (PreferencesHelpers.GetBarcodeEndTrimBy() <= result.Length)
                    {
                        barcodeEntry.Text = result.Substring(0, result.Length - PreferencesHelpers.GetBarcodeEndTrimBy());
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode);
                        });
                    }
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// Fills codeEntry from the camera with the untrimmed result; a null result leaves the
        /// entry unchanged.
        /// </summary>
        async private void cameraCodeEntryButton_Clicked(object sender, System.EventArgs e)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }


            PermissionStatus status2 = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (status2 != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                status2 = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (status == PermissionStatus.Granted && status2 == PermissionStatus.Granted)
            {
                string result = await DependencyService.Get<ICustomBarcodeScanner>().Scan();
                if (result != null)
                {
                    codeEntry.Text = result;
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }
    }
}
