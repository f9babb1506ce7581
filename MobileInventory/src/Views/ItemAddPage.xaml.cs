/*
 * Builds an add or edit form for an item whose input controls are created in code, in an order
 * taken from a JSON field configuration saved in preferences, followed by custom fields loaded
 * from a service. Both constructors set an ItemAddViewModel as the binding context and then call
 * InitializePage. InitializePage resets the static control lists, inflates the XAML, starts
 * LoadFields, optionally wires a DataWedge scanner, and subscribes to MessagingCenter messages.
 * Category, tag, measurement unit, custom field and image pages report their results through those
 * messages; the handlers write into the view model and pop the modal page, and the bound controls
 * show the result. Barcodes reach an entry either from the camera scanner when a button is tapped
 * or from DataWedge, which is resumed only while a scannable entry has focus. CleanUp removes
 * every subscription and the scan handler, and runs on the back button, the close button and the
 * "CleanUpOnClose" message.
 */
using Microsoft.AppCenter.Analytics;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Newtonsoft.Json;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemAddPage : ContentPage
    {
        //Must be static. If not, when device rotated, reference lost
        public static List<MyEntry> MyEntries;

        //Must be static. If not, when device rotated, reference lost
        public static List<MyLabel> MyLabels;

        //Must be static. If not, when device rotated, reference lost
        public static List<CustomNullableDatePicker> MyDatePickers;

        //Must be static. If not, when device rotated, reference lost
        public static List<MySfButton> MySfButtons;

        /// <summary>
        /// Set by both constructors. It is null when the list-based constructor is called without
        /// an id.
        /// </summary>
        int? itemId;
        /// <summary>
        /// Guards the selector taps against opening a second modal page. Most handlers set it to
        /// true before PushModalAsync and back to false after. AddCustomFieldButton_Clicked leaves
        /// it set, and the "ReloadCustomFieldsItemAdd" handler or a later click clears it.
        /// </summary>
        bool isNavigation = false;
        /// <summary>
        /// Set when a selector page is opened or returns a value. OnAppearing clears it again.
        /// </summary>
        bool isFromSelect = false;

        /// <summary>
        /// Non-null only when InitializePage found both App.IsZebraDevice and the DataWedge
        /// preference true. Every scanner handler checks it for null first, so on other devices the
        /// DataWedge code paths do nothing.
        /// </summary>
        IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// True only while the barcode entry, the code entry or a scannable custom entry has focus.
        /// HandleOnScanDataCollected drops any scan that arrives while it is false.
        /// </summary>
        bool _acceptScannedBarcode;

        /// <summary>
        /// Together with _focusedCustomEntryIndex, records which scannable custom MyEntry has
        /// focus, by its ListIndex, so that a DataWedge scan can be written into it.
        /// MyEntry_Unfocused resets them to false and 0.
        /// </summary>
        bool _customEntryFocused;
        int _focusedCustomEntryIndex;

        /// <summary>
        /// References to the controls that LoadFields builds. A field hidden in the configuration
        /// is never built, so its reference stays null, which is why the scan handler checks
        /// barcodeEntry and codeEntry for null. A rebuild after a custom field is added replaces
        /// them with the new controls.
        /// </summary>
        Entry barcodeEntry;
        Entry nameEntry;
        Entry codeEntry;
        CustomNumericEntry priceEntry;
        Entry stockEntry;
        Editor noteEntry;
        SfButton noteEntryClearButton;
        Image itemImage;
        Entry predefinedQuantityEntry;

        /// <summary>
        /// The binding context must be set before InitializePage runs, because LoadFields casts it
        /// to ItemAddViewModel and waits on its CustomFields list. The view model receives the item
        /// list, the custom field definitions and the optional id.
        /// </summary>
        public ItemAddPage(List<ItemFull> items, List<ItemCustomField> itemCustomFields, int? itemId = null)
        {
            this.itemId = itemId;
            BindingContext = new ItemAddViewModel(items, itemCustomFields, itemId);

            InitializePage();
        }

        /// <summary>
        /// Builds the form for an existing Item. It takes the id from the item and hands the whole
        /// item to the view model before the page is initialized.
        /// </summary>
        public ItemAddPage(Item item)
        {
            itemId = item.ItemId;
            BindingContext = new ItemAddViewModel(item);

            InitializePage();
        }

        /// <summary>
        /// The order matters here. The static lists are reset first, then InitializeComponent
        /// creates fieldsStackLayout, then LoadFields fills it, and only then are the scanner and
        /// the message handlers attached. InitializePage is called from both constructors; calling
        /// it again would add the MessagingCenter subscriptions a second time.
        /// </summary>
        public void InitializePage()
        {
            // Each static list starts empty for this page, discarding controls from an earlier
            // instance. The same-named static lists on ListAddPage and ListItemAddPage are set to
            // null at the same time. The scan handlers look controls up in these lists by
            // ListIndex.
            MyEntries = new List<MyEntry>();
            if (ListAddPage.MyEntries != null)
            {
                ListAddPage.MyEntries = null;
            }
            if (ListItemAddPage.MyEntries != null)
            {
                ListItemAddPage.MyEntries = null;
            }

            MyLabels = new List<MyLabel>();
            if (ListAddPage.MyLabels != null)
            {
                ListAddPage.MyLabels = null;
            }
            if (ListItemAddPage.MyLabels != null)
            {
                ListItemAddPage.MyLabels = null;
            }

            MyDatePickers = new List<CustomNullableDatePicker>();
            if (ListAddPage.MyDatePickers != null)
            {
                ListAddPage.MyDatePickers = null;
            }
            if (ListItemAddPage.MyDatePickers != null)
            {
                ListItemAddPage.MyDatePickers = null;
            }

            MySfButtons = new List<MySfButton>();
            if (ListAddPage.MySfButtons != null)
            {
                ListAddPage.MySfButtons = null;
            }
            if (ListItemAddPage.MySfButtons != null)
            {
                ListItemAddPage.MySfButtons = null;
            }

            // This must run before LoadFields, since LoadFields adds every field to
            // fieldsStackLayout, which the XAML defines.
            InitializeComponent();

            // LoadFields is async void and is not awaited. InitializePage goes on to the
            // subscriptions as soon as LoadFields reaches its first await on the custom field
            // service, and the fields appear when it finishes.
            LoadFields();

            // DataWedge is wired only on devices where App.IsZebraDevice is true and the user
            // preference enables it. Otherwise _dataWedgeScanner stays null and only the camera
            // buttons can scan.
            if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                // The scanner is suspended right after intent scanning is enabled. Scans are then
                // ignored until a barcode, code or scannable custom entry takes focus and resumes
                // it.
                DataWedgeHelpers.SuspendScanner();
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }

            // The view model reports errors as a string message, and they are shown here as an
            // alert with an OK button.
            MessagingCenter.Subscribe<ItemAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            // The fields are built again so that the new custom field shows on this form.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemAdd", async (obj) =>
            {
                // The view model's custom fields are reloaded before the form is cleared and
                // rebuilt, so that LoadFields finds the new field in CustomFields. isNavigation is
                // cleared because AddCustomFieldButton_Clicked left it set when it opened the
                // custom field page.
                await (BindingContext as ItemAddViewModel).ReloadCustomFields();
                fieldsStackLayout.Children.Clear();
                LoadFields();
                isNavigation = false;
            });

            // A CategoryDisplay whose CategoryId is null stands for "no category", so the small
            // header label is shown only for a real category. The selector is then popped.
            MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected", async (obj, selectedCategory) =>
            {
                (BindingContext as ItemAddViewModel).SelectedCategory = selectedCategory;
                (BindingContext as ItemAddViewModel).IsVisibleCategoryLabel = selectedCategory.CategoryId != null ? true : false;

                isFromSelect = true;
                // The selector is popped only if something is on the modal stack. A message that
                // arrives with no modal open changes the view model and nothing else.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // Rebuilds the tag text as a comma-joined list. The new TagDisplay starts with a null
            // Name, so the first tag gets no leading comma. For tags "A" and "B": null becomes
            // "A", then "A," and then "A,B". SelectedTags gets fresh TagDisplay objects that carry
            // only TagId and Name.
            MessagingCenter.Subscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected", async (obj, selectedTags) =>
            {
                if (selectedTags.Count > 0)
                {
                    (BindingContext as ItemAddViewModel).SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                    (BindingContext as ItemAddViewModel).SelectedTags = new List<TagDisplay>();

                    foreach (var item in selectedTags)
                    {
                        if (!string.IsNullOrWhiteSpace((BindingContext as ItemAddViewModel).SelectedTagsString.Name))
                        {
                            (BindingContext as ItemAddViewModel).SelectedTagsString.Name += ",";
                        }

                        (BindingContext as ItemAddViewModel).SelectedTagsString.Name += item.Name;

                        (BindingContext as ItemAddViewModel).SelectedTags.Add(new TagDisplay { TagId = item.TagId, Name = item.Name });
                    }

                    (BindingContext as ItemAddViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ItemAddViewModel).SelectedTagsString = new TagDisplay { Name = AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ItemAddViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ItemAddViewModel).IsVisibleTagsLabel = false;
                }

                isFromSelect = true;
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // Handles a single tag choice. A tag whose Name equals the "Tags" placeholder text is
            // treated as clearing the selection, so the grey placeholder comes back and the header
            // label is hidden. Any other tag replaces the whole selection.
            MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected", async (obj, selectedTag) =>
            {
                if (selectedTag.Name != AppResources.Tags)
                {
                    (BindingContext as ItemAddViewModel).SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                    (BindingContext as ItemAddViewModel).SelectedTags = new List<TagDisplay>();

                    (BindingContext as ItemAddViewModel).SelectedTagsString.Name += selectedTag.Name;

                    (BindingContext as ItemAddViewModel).SelectedTags.Add(new TagDisplay { TagId = selectedTag.TagId, Name = selectedTag.Name });

                    (BindingContext as ItemAddViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ItemAddViewModel).SelectedTagsString = new TagDisplay { Name = AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ItemAddViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ItemAddViewModel).IsVisibleTagsLabel = false;
                }

                isFromSelect = true;
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // Works like the category message: a unit with a null MeasurementUnitId counts as
            // "none", and the header label is shown only for a real unit.
            MessagingCenter.Subscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitSelected", async (obj, selectedMeasurementUnit) =>
            {
                (BindingContext as ItemAddViewModel).SelectedMeasurementUnit = selectedMeasurementUnit;
                (BindingContext as ItemAddViewModel).IsVisibleMeasurementUnitLabel = selectedMeasurementUnit.MeasurementUnitId != null ? true : false;

                isFromSelect = true;
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // Lets the view model ask the page to drop its subscriptions when it closes the form
            // itself.
            MessagingCenter.Subscribe<ItemAddViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
            });

            // Receives the path of the edited image file. ImageRemoveButton_Clicked leaves the
            // image at opacity 0, so in that case it is faded back in before the new source is
            // set. The stream factory opens the file each time the image loads. EditImagePath is
            // kept for the preview tap, and the HasImage and HasNoImage flags switch which buttons
            // are visible.
            MessagingCenter.Subscribe<ImageEditorPage, string>(this, "CropedItemImage", async (obj, imagePath) =>
            {
                if (itemImage.Opacity == 0)
                {
                    await itemImage.FadeTo(100, 500, Easing.SpringOut);
                }

                (BindingContext as ItemAddViewModel).ImageSource = ImageSource.FromStream(() => new FileStream(imagePath, FileMode.Open));
                (BindingContext as ItemAddViewModel).EditImagePath = imagePath;
                (BindingContext as ItemAddViewModel).HasImage = true;
                (BindingContext as ItemAddViewModel).HasNoImage = false;

                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            });
        }

        #region External
        /// <summary>
        /// Each Unsubscribe call repeats the sender and argument types of its Subscribe call in
        /// InitializePage, because MessagingCenter keys a subscription on the message name and
        /// those types. All eight messages are removed. The scan event is detached only when the
        /// scanner was wired.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<ItemAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemAdd");
            MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected");
            MessagingCenter.Unsubscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected");
            MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected");
            MessagingCenter.Unsubscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitSelected");
            MessagingCenter.Unsubscribe<ItemAddViewModel>(this, "CleanUpOnClose");
            MessagingCenter.Unsubscribe<ImageEditorPage, string>(this, "CropedItemImage");

            // The scanner service keeps a reference to this page's handler until it is removed
            // here.
            if (_dataWedgeScanner != null)
            {
                _dataWedgeScanner.OnScanDataCollected -= HandleOnScanDataCollected;
            }
        }

        /// <summary>
        /// Writes a DataWedge scan into the focused field, checking the barcode entry first, then
        /// the code entry, then a focused scannable custom entry. No end trimming is applied here,
        /// unlike the camera path for the barcode field.
        /// </summary>
        private void HandleOnScanDataCollected(object app, DataWedgeScannedEventArgs data)
        {

            if (_acceptScannedBarcode)
            {
                if (barcodeEntry != null && barcodeEntry.IsFocused == true)
                {
                    barcodeEntry.Text = data.Data;
                }
                else if (codeEntry != null && codeEntry.IsFocused == true)
                {
                    codeEntry.Text = data.Data;
                }
                else
                {
                    if (_customEntryFocused)
                    {
                        // Takes the first MyEntry whose ListIndex equals the index that
                        // MyEntry_Focused recorded for the entry that has focus.
                        MyEntries.Where(m => m.ListIndex == _focusedCustomEntryIndex).FirstOrDefault().Text = data.Data;
                    }
                }
            }
        }
        #endregion

        #region System
        /// <summary>
        /// Removes the subscriptions before the base class handles the back press and the page is
        /// left.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }
        #endregion

        #region UI events

        /// <summary>
        /// Removes the subscriptions first, then pops the page only if it sits on the modal stack.
        /// </summary>
        private async void CloseAddItemButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Selects the whole price text so typing replaces it. For "12.50" the cursor goes to 0 and
        /// the selection length becomes 5; null or empty text gives a length of 0. The selection is
        /// posted to the main thread instead of being set directly in the focus event.
        /// </summary>
        private void priceEntry_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                priceEntry.CursorPosition = 0;
                priceEntry.SelectionLength = !string.IsNullOrEmpty(priceEntry.Text) ? priceEntry.Text.Length : 0;
            });
        }

        /// <summary>
        /// Same whole-text selection as the price entry, applied to the predefined quantity entry.
        /// </summary>
        private void predefinedQuantityEntry_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                predefinedQuantityEntry.CursorPosition = 0;
                predefinedQuantityEntry.SelectionLength = !string.IsNullOrEmpty(predefinedQuantityEntry.Text) ? predefinedQuantityEntry.Text.Length : 0;
            });
        }

        /// <summary>
        /// Shows the clear button on focus only when the note already has text. This check uses
        /// IsNullOrEmpty, while noteEntry_TextChanged uses IsNullOrWhiteSpace.
        /// </summary>
        private void noteEntry_Focused(object sender, FocusEventArgs e)
        {
            var entry = sender as Editor;
            if (!string.IsNullOrEmpty(entry.Text))
            {
                noteEntryClearButton.IsVisible = true;
            }
        }

        /// <summary>
        /// The clear button is shown only while the note editor has focus.
        /// </summary>
        private void noteEntry_Unfocused(object sender, FocusEventArgs e)
        {
            noteEntryClearButton.IsVisible = false;
        }

        /// <summary>
        /// Keeps the clear button in step with the text while typing. Text made only of whitespace
        /// hides it.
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
        /// Empties the Note property in the view model, then gives focus back to the editor.
        /// </summary>
        private void noteEntryClearButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ItemAddViewModel).Note = "";
            noteEntry.Focus();
        }

        /// <summary>
        /// Attached only to custom entries marked IsScannable. While one has focus, the scanner
        /// runs and scans are routed to that entry by its ListIndex.
        /// </summary>
        private void MyEntry_Focused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = true;
                DataWedgeHelpers.ResumeScanner();

                _customEntryFocused = true;
                _focusedCustomEntryIndex = (sender as MyEntry).ListIndex;
            }
        }

        /// <summary>
        /// Undoes MyEntry_Focused: scans are refused, the scanner is suspended and the index goes
        /// back to 0.
        /// </summary>
        private void MyEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
            {
                _acceptScannedBarcode = false;
                DataWedgeHelpers.SuspendScanner();

                _customEntryFocused = false;
                _focusedCustomEntryIndex = 0;
            }
        }

        /// <summary>
        /// Camera scan for a scannable custom field. Camera and flashlight permissions are each
        /// checked and, if not granted, requested, and both must end up granted. A null result from
        /// the scanner leaves the entry unchanged.
        /// </summary>
        private async void MySfButton_Clicked(object sender, EventArgs e)
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            var flashlightStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (flashlightStatus != PermissionStatus.Granted)
            {
                flashlightStatus = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (cameraStatus == PermissionStatus.Granted && flashlightStatus == PermissionStatus.Granted)
            {
                var barcodeScanner = DependencyService.Get<ICustomBarcodeScanner>();
                var barcode = await barcodeScanner.Scan();

                if (barcode != null)
                {
                    // The button and its entry are paired through ListIndex, since both bind it to
                    // the same CustomFieldIndex. The button is found in MySfButtons, and its index
                    // is then used to find the entry in MyEntries.
                    var customfield = MySfButtons.Where(m => m.ListIndex == (sender as MySfButton).ListIndex).FirstOrDefault();
                    MyEntries.Where(m => m.ListIndex == customfield.ListIndex).FirstOrDefault().Text = barcode;
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// Opens the category selector, passing an empty list when no category is chosen and a
        /// one-item list with the current category otherwise. PushModalAsync completes once the
        /// page is shown, not when it closes, so isNavigation only blocks taps during the push. The
        /// chosen value comes back through the "CategorySelected" message.
        /// </summary>
        private async void CategorySelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                if ((BindingContext as ItemAddViewModel).SelectedCategory.CategoryId == null)
                {
                    await Navigation.PushModalAsync(new CategorySelectPage(new List<CategoryDisplay>()));
                }
                else
                {
                    await Navigation.PushModalAsync(new CategorySelectPage(new List<CategoryDisplay>() { (BindingContext as ItemAddViewModel).SelectedCategory }));
                }

                isNavigation = false;

                isFromSelect = true;
            }
        }

        /// <summary>
        /// Opens the tag selector with the current tag list. The result comes back through the
        /// "TagsSelected" or "TagSelected" message.
        /// </summary>
        private async void TagsSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                await Navigation.PushModalAsync(new TagSelectPage((BindingContext as ItemAddViewModel).SelectedTags));

                isNavigation = false;

                isFromSelect = true;
            }
        }

        /// <summary>
        /// Opens the measurement unit list with the current unit. The choice comes back through the
        /// "MeasurementUnitSelected" message.
        /// </summary>
        private async void MeasurementUnitSelectTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                await Navigation.PushModalAsync(new MeasurementUnitsPage((BindingContext as ItemAddViewModel).SelectedMeasurementUnit, true));

                isNavigation = false;

                isFromSelect = true;
            }

        }

        /// <summary>
        /// The first click opens the custom field page and leaves isNavigation set. If no
        /// "ReloadCustomFieldsItemAdd" message clears it, the next click only clears the flag, and
        /// a further click opens the page again.
        /// </summary>
        private async void AddCustomFieldButton_Clicked(object sender, EventArgs e)
        {
            if (!isNavigation)
            {
                isNavigation = true;

                await Navigation.PushModalAsync(new CustomFieldAddPage(null, true));
            }
            else
            {
                isNavigation = false;
            }
        }

        /// <summary>
        /// Camera scan for the barcode field, using the same permission steps as the custom field
        /// scan. The last GetBarcodeEndTrimBy() characters are cut from the result. With a trim of
        /// 2, "123456" becomes "1234", and a trim equal to the length gives an empty string. A trim
        /// longer than the barcode leaves the entry as it was and shows a toast instead.
        /// </summary>
        private async void cameraBarcodeEntryButton_Clicked(object sender, EventArgs e)
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            var flashlightStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (flashlightStatus != PermissionStatus.Granted)
            {
                flashlightStatus = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (cameraStatus == PermissionStatus.Granted && flashlightStatus == PermissionStatus.Granted)
            {
                var barcodeScanner = DependencyService.Get<ICustomBarcodeScanner>();
                var barcode = await barcodeScanner.Scan();

                if (barcode != null)
                {
                    if (PreferencesHelpers.GetBarcodeEndTrimBy() <= barcode.Length)
                    {
                        barcodeEntry.Text = barcode.Substring(0, barcode.Length - PreferencesHelpers.GetBarcodeEndTrimBy());
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IToastService>().ShowToast(AppResources.BarcodeEndTrimLongerThanBarcode));
                    }
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// Camera scan for the code field. The result is written into the entry unchanged, with no
        /// end trimming.
        /// </summary>
        private async void cameraCodeEntryButton_Clicked(object sender, EventArgs e)
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            var flashlightStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (flashlightStatus != PermissionStatus.Granted)
            {
                flashlightStatus = await Permissions.RequestAsync<Permissions.Flashlight>();
            }

            if (cameraStatus == PermissionStatus.Granted && flashlightStatus == PermissionStatus.Granted)
            {
                var barcodeScanner = DependencyService.Get<ICustomBarcodeScanner>();
                var barcode = await barcodeScanner.Scan();

                if (barcode != null)
                {
                    codeEntry.Text = barcode;
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantScanBarcodesWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// Shared by the add and change image buttons. It gathers camera, storage read and storage
        /// write permissions, and all three must be granted. On Android with major version 13 or
        /// higher, read access goes through the IStoragePermissions service and write access is
        /// treated as granted. Elsewhere, the standard StorageRead and StorageWrite permissions are
        /// checked and requested.
        /// </summary>
        private async void AddImageButton_Clicked(object sender, EventArgs e)
        {
            var cameraPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraPermissionStatus != PermissionStatus.Granted)
            {
                cameraPermissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            PermissionStatus storageReadPermissionStatus;

            if ((Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13))
            {
                storageReadPermissionStatus = await DependencyService.Get<IStoragePermissions>().CheckStatusAsync();
                if (storageReadPermissionStatus != PermissionStatus.Granted)
                {
                    storageReadPermissionStatus = await DependencyService.Get<IStoragePermissions>().RequestAsync();
                }
            }
            else
            {
                storageReadPermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (storageReadPermissionStatus != PermissionStatus.Granted)
                {
                    storageReadPermissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }
            }

            PermissionStatus storageWritePermissionStatus;

            if ((Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major >= 13))
            {
                storageWritePermissionStatus = PermissionStatus.Granted;
            }
            else
            {
                storageWritePermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (storageWritePermissionStatus != PermissionStatus.Granted)
                {
                    storageWritePermissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
            }


            // Android passes an image stream to the editor and iOS passes a file result, each with
            // a new GUID string. Other platforms do nothing, and a cancelled pick returns null and
            // opens nothing. The edited image comes back through the "CropedItemImage" message.
            if (cameraPermissionStatus == PermissionStatus.Granted && storageReadPermissionStatus == PermissionStatus.Granted && storageWritePermissionStatus == PermissionStatus.Granted)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    var imageStream = await DependencyService.Get<IPhotoPicker>().GetImageStreamAsync();

                    if (imageStream != null)
                    {
                        await Navigation.PushModalAsync(new ImageEditorPage(imageStream, Guid.NewGuid().ToString()));
                    }
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    var fileResult = await DependencyService.Get<IPhotoPicker>().GetImageFileResult();

                    if (fileResult != null)
                    {
                        await Navigation.PushModalAsync(new ImageEditorPage(fileResult, Guid.NewGuid().ToString()));
                    }
                }
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.CantAddItemImageWithoutPermission, AppResources.OK);
            }
        }

        /// <summary>
        /// The fade-out over 500 ms finishes before the view model is cleared. The image is left at
        /// opacity 0, which the "CropedItemImage" handler checks before fading it back in.
        /// </summary>
        private async void ImageRemoveButton_Clicked(object sender, EventArgs e)
        {
            await itemImage.FadeTo(0, 500, Easing.SpringIn);

            (BindingContext as ItemAddViewModel).ImageSource = null;
            (BindingContext as ItemAddViewModel).HasImage = false;
            (BindingContext as ItemAddViewModel).HasNoImage = true;
        }

        /// <summary>
        /// Opens a platform preview of the file at EditImagePath, the path the "CropedItemImage"
        /// handler stored.
        /// </summary>
        private void imageTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IPreviewPhoto>().PreviewPhoto((BindingContext as ItemAddViewModel).EditImagePath);
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// On iOS it waits 100 ms before setting the status bar to the PrimaryColor resource. It
        /// also clears isFromSelect when returning from a selector.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //Change status bar color on iOS
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }

            if (isFromSelect)
            {
                isFromSelect = false;
            }
        }
        /// <summary>
        /// Hides the soft keyboard each time the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        #endregion

        #region Other

        /// <summary>
        /// Builds the form in the configured order. SetField gives each built-in field, and then
        /// each custom field, an order value: its index in the saved configuration, null if the
        /// field is marked unused, or a counter from 1001 upward if it is missing. Null entries are
        /// dropped and the rest are sorted by that value, so configured fields come first and
        /// unconfigured ones follow in the default sequence. Each sorted field is built as a
        /// control and added to fieldsStackLayout.
        /// </summary>
        private async void LoadFields()
        {
            //Load jsoned saved fields configuration
            var itemFieldsConfigurationString = PreferencesHelpers.GetItemFieldsConfiguration();
            // An empty or missing configuration leaves this list empty. Every field then gets its
            // counter value, and the form shows all fields in the default order below.
            List<ItemField> fieldsConfiguration = new List<ItemField>();
            if (!string.IsNullOrEmpty(itemFieldsConfigurationString))
            {
                fieldsConfiguration = JsonConvert.DeserializeObject<List<ItemField>>(itemFieldsConfigurationString);
            }

            //Create list for ordering configured fields against default order
            List<ItemFieldOrder> fields = new List<ItemFieldOrder>();

            //If field not in configuration set its order after last one in config
            int notInConfigCounter = 1001;

            // Every call uses up one counter value, even for configured or hidden fields. Take a
            // saved list of Name (used), Barcode (unused) and Price (used). Barcode gives null,
            // Name gets 0, Code 1003, Price 2 and Stock 1005. The form then shows Name, Price,
            // Code, Stock and the rest in this sequence.
            fields.Add(SetField("Barcode", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Name", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Code", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Price", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Stock", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Note", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("PredefinedQuantity", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("MeasurementUnit", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Category", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Tags", fieldsConfiguration, notInConfigCounter++));
            fields.Add(SetField("Image", fieldsConfiguration, notInConfigCounter++));

            //Get custom fields

            var customFields = await DependencyService.Get<Data.Interfaces.ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);

            // A failed response adds no custom fields. On success, each field gets the key
            // "Custom_" plus its id and continues the counter after the built-in fields, starting
            // at 1012.
            if (customFields.ResponseType == ResponseType.Success)
            {
                foreach (var cf in (List<CustomField>)customFields.ResponseObject)
                {
                    fields.Add(SetField("Custom_" + cf.CustomFieldId, fieldsConfiguration, notInConfigCounter++));
                }
            }

            //Order fields
            foreach (var field in fields.Where(f => f != null).OrderBy(f => f.Order))
            {
                //If field is custom field
                if (field.FieldName.Contains("Custom_"))
                {
                    // The id is the text after the last underscore, so "Custom_42" gives "42".
                    var customFieldId = field.FieldName.Split('_').LastOrDefault();

                    // Polls every 50 ms until the view model's CustomFields list has entries
                    // before looking up the definition.
                    while ((BindingContext as ItemAddViewModel).CustomFields.Count == 0)
                    {
                        await Task.Delay(50);
                    }

                    // Matches the view model entry by id. If the view model has no entry with that
                    // id, the custom field is not shown.
                    var customField = (BindingContext as ItemAddViewModel).CustomFields.Where(c => c.CustomFieldId == int.Parse(customFieldId)).FirstOrDefault();
                    if (customField != null)
                    {
                        // The StackLayout is bound to the view model entries with this id, and the
                        // template builds one input per entry. Its bindings such as Name, CFValue,
                        // Keyboard and CustomFieldIndex resolve against that entry.
                        var stackLayout = new StackLayout();
                        BindableLayout.SetItemsSource(stackLayout, (BindingContext as ItemAddViewModel).CustomFields.Where(c => c.CustomFieldId == customField.CustomFieldId));

                        // The control type comes from the captured customField's flags, checked in
                        // the order IsEntry, IsNumeric, IsDatePicker. If none is set, the template
                        // returns an input layout with no input view.
                        var dataTemplate = new DataTemplate(() =>
                        {
                            var textInputLayout = new SfTextInputLayout();
                            textInputLayout.SetBinding(SfTextInputLayout.HintProperty, "Name");

                            if (customField.IsEntry)
                            {
                                var entry = new MyEntry
                                {
                                    ReturnType = ReturnType.Next,
                                    ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                                };
                                entry.SetBinding(Entry.TextProperty, "CFValue");
                                entry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                                // ListIndex is bound to CustomFieldIndex, the same value the scan
                                // button binds at the line below the button, which is how the scan
                                // handlers pair a button or focus event with its entry.
                                entry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");

                                textInputLayout.InputView = entry;

                                // Only scannable text entries get a camera button and the focus
                                // handlers that resume and suspend the DataWedge scanner.
                                if (customField.IsScannable)
                                {
                                    var scanButton = new MySfButton
                                    {
                                        HeightRequest = 42,
                                        WidthRequest = 42,
                                        CornerRadius = 50,
                                        BackgroundColor = Color.Transparent,
                                        Text = "\uF030",
                                        FontFamily = (Device.RuntimePlatform == "Android") ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : ((Device.RuntimePlatform == "iOS") ? "FontAwesome5Pro-Light" : ""),
                                        TextColor = Color.FromHex("#3A3A3A"),
                                        FontSize = 20,
                                    };
                                    scanButton.SetBinding(MySfButton.ListIndexProperty, "CustomFieldIndex");
                                    scanButton.Clicked += MySfButton_Clicked;

                                    textInputLayout.TrailingView = scanButton;
                                    textInputLayout.TrailingViewPosition = ViewPosition.Inside;

                                    entry.Focused += this.MyEntry_Focused;
                                    entry.Unfocused += this.MyEntry_Unfocused;
                                }
                            }
                            else if (customField.IsNumeric)
                            {
                                var entry = new CustomNumericEntry
                                {
                                    ReturnType = ReturnType.Next,
                                    ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                                };
                                entry.SetBinding(Entry.TextProperty, "CFValue");
                                entry.SetBinding(Entry.KeyboardProperty, "Keyboard");
                                entry.SetBinding(MyEntry.ListIndexProperty, "CustomFieldIndex");

                                textInputLayout.InputView = entry;
                            }
                            else if (customField.IsDatePicker)
                            {
                                // The nullable date picker writes its date into the same CFValue
                                // property that the text entries use.
                                var duePicker = new CustomNullableDatePicker
                                {
                                    Placeholder = "",
                                };
                                duePicker.SetBinding(CustomNullableDatePicker.NullableDateProperty, "CFValue");
                                duePicker.SetBinding(CustomNullableDatePicker.ListIndexProperty, "CustomFieldIndex");

                                textInputLayout.InputView = duePicker;
                            }

                            return textInputLayout;
                        });

                        BindableLayout.SetItemTemplate(stackLayout, dataTemplate);

                        // Each custom field gets its own StackLayout, added at its place in the
                        // sorted order.
                        fieldsStackLayout.Children.Add(stackLayout);
                    }
                }
                // If field Name
                else if (field.FieldName == "Name")
                {
                    var nameFieldInputLayout = new SfTextInputLayout();
                    nameFieldInputLayout.Hint = AppResources.Name;
                    //Name field entry
                    nameEntry = new Entry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                    };
                    // The binding path is the field key itself. The built-in keys Name, Barcode,
                    // Code, Price, Stock, Note and PredefinedQuantity must therefore match
                    // property names on the view model.
                    nameEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    nameFieldInputLayout.InputView = nameEntry;

                    fieldsStackLayout.Children.Add(nameFieldInputLayout);
                }
                // If field Barcode or field Code
                else if (field.FieldName == "Barcode" || field.FieldName == "Code")
                {
                    var codeFieldInputLayout = new SfTextInputLayout();
                    // Barcode and Code share one layout shape with a camera button. They differ in
                    // hint, target entry and which scan handler the button calls.
                    codeFieldInputLayout.Hint = (field.FieldName == "Barcode") ? AppResources.Barcode : AppResources.Code;

                    if (field.FieldName == "Barcode")
                    {
                        //Barcode field entry
                        barcodeEntry = new Entry
                        {
                            ReturnType = ReturnType.Next,
                            ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                        };
                        barcodeEntry.SetBinding(Entry.TextProperty, field.FieldName);
                        // Focus on the barcode entry resumes DataWedge and lets scans in. Losing
                        // focus suspends it again. The code entry below does the same.
                        barcodeEntry.Focused += (s, e) =>
                        {
                            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();
                            }
                        };
                        barcodeEntry.Unfocused += (s, e) =>
                        {
                            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = false;
                                DataWedgeHelpers.SuspendScanner();
                            }
                        };
                        codeFieldInputLayout.InputView = barcodeEntry;
                    }
                    else
                    {
                        //Code field entry
                        codeEntry = new Entry
                        {
                            ReturnType = ReturnType.Next,
                            ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                        };
                        codeEntry.SetBinding(Entry.TextProperty, field.FieldName);
                        codeEntry.Focused += (s, e) =>
                        {
                            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = true;
                                DataWedgeHelpers.ResumeScanner();
                            }
                        };
                        codeEntry.Unfocused += (s, e) =>
                        {
                            if (_dataWedgeScanner != null && App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                            {
                                _acceptScannedBarcode = false;
                                DataWedgeHelpers.SuspendScanner();
                            }
                        };
                        codeFieldInputLayout.InputView = codeEntry;
                    }

                    var scanButton = new SfButton
                    {
                        HeightRequest = 42,
                        WidthRequest = 42,
                        CornerRadius = 50,
                        BackgroundColor = Color.Transparent,
                        Text = "\uF030",
                        FontFamily = (Device.RuntimePlatform == "Android") ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : ((Device.RuntimePlatform == "iOS") ? "FontAwesome5Pro-Light" : ""),
                        TextColor = Color.FromHex("#3A3A3A"),
                        FontSize = 20
                    };
                    // The barcode button applies end trimming and the code button does not. The
                    // handlers are otherwise the same.
                    if (field.FieldName == "Barcode")
                    {
                        scanButton.Clicked += cameraBarcodeEntryButton_Clicked;
                    }
                    else
                    {
                        scanButton.Clicked += cameraCodeEntryButton_Clicked;
                    }

                    codeFieldInputLayout.TrailingView = scanButton;
                    codeFieldInputLayout.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(codeFieldInputLayout);
                }
                // If field price
                else if (field.FieldName == "Price")
                {
                    var priceFrameInputLayout = new SfTextInputLayout();
                    priceFrameInputLayout.Hint = AppResources.Price;
                    //Price field entry
                    priceEntry = new CustomNumericEntry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                        Keyboard = Keyboard.Numeric,
                        ListIndex = -1
                    };
                    // priceEntry_Focused selects the whole price text when the entry gains focus.
                    priceEntry.Focused += priceEntry_Focused;
                    priceEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    priceFrameInputLayout.InputView = priceEntry;

                    var currencyLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    // The trailing label shows the LocalCurrency value from the view model next to
                    // the price.
                    currencyLabel.SetBinding(Label.TextProperty, "LocalCurrency");
                    priceFrameInputLayout.TrailingView = currencyLabel;
                    priceFrameInputLayout.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(priceFrameInputLayout);
                }
                // If field stock
                else if (field.FieldName == "Stock")
                {
                    var stockFrameInputLayout = new SfTextInputLayout();
                    stockFrameInputLayout.Hint = AppResources.Stock;
                    //Stock field entry
                    stockEntry = new Entry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                        Keyboard = Keyboard.Numeric,
                        IsReadOnly = true
                    };
                    // Stock is shown bound to the view model but is read-only on this form.
                    stockEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    stockFrameInputLayout.InputView = stockEntry;

                    fieldsStackLayout.Children.Add(stockFrameInputLayout);
                }
                // If field Note
                else if (field.FieldName == "Note")
                {
                    var noteFrameInputLayout = new SfTextInputLayout();
                    noteFrameInputLayout.Hint = AppResources.Note;
                    //Note field entry
                    noteEntry = new Editor();
                    // The editor's focus and text events show and hide the clear button defined
                    // just below.
                    noteEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    noteEntry.Focused += noteEntry_Focused;
                    noteEntry.Unfocused += noteEntry_Unfocused;
                    noteEntry.TextChanged += noteEntry_TextChanged;
                    noteFrameInputLayout.InputView = noteEntry;

                    noteEntryClearButton = new SfButton
                    {
                        HeightRequest = 42,
                        WidthRequest = 42,
                        CornerRadius = 50,
                        BackgroundColor = Color.Transparent,
                        Text = "\uF00D",
                        FontFamily = (Device.RuntimePlatform == "Android") ? "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro-Light-300" : ((Device.RuntimePlatform == "iOS") ? "FontAwesome5Pro-Light" : ""),
                        TextColor = Color.FromHex("#3A3A3A"),
                        FontSize = 20,
                        IsVisible = !string.IsNullOrEmpty(noteEntry.Text)
                    };
                    noteEntryClearButton.Clicked += noteEntryClearButton_Clicked;

                    noteFrameInputLayout.TrailingView = noteEntryClearButton;
                    noteFrameInputLayout.TrailingViewPosition = ViewPosition.Inside;

                    fieldsStackLayout.Children.Add(noteFrameInputLayout);
                }
                else if (field.FieldName == "MeasurementUnit" || field.FieldName == "Category" || field.FieldName == "Tags")
                {
                    // Measurement unit, category and tags share one tappable row. It has a small
                    // header label, the chosen value, and a right arrow.
                    var labelFrame = new Frame
                    {
                        Padding = new Thickness(0),
                        HasShadow = false,
                        CornerRadius = (float)Application.Current.Resources["DefaultControlCornerRadius"]
                    };

                    var labelEffectsView = new Syncfusion.XForms.EffectsView.SfEffectsView
                    {
                        Padding = new Thickness(8, 0, 8, 8),
                        BackgroundColor = Color.White
                    };

                    // Navigation is started from AnimationCompleted, so the selector opens after
                    // the effects view's touch animation ends.
                    if (field.FieldName == "MeasurementUnit")
                    {
                        labelEffectsView.AnimationCompleted += MeasurementUnitSelectTapGestureRecognizer_Tapped;
                    }
                    else if (field.FieldName == "Category")
                    {
                        labelEffectsView.AnimationCompleted += CategorySelectTapGestureRecognizer_Tapped;
                    }
                    else if (field.FieldName == "Tags")
                    {
                        labelEffectsView.AnimationCompleted += TagsSelectTapGestureRecognizer_Tapped;
                    }

                    var labelGrid = new Grid
                    {
                        Padding = new Thickness(16, 12, 16, 8),
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Auto }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition { Height = 20 },
                            new RowDefinition { Height = GridLength.Auto }
                        }
                    };

                    var selectTypeLabel = new Label();
                    var measureUnitLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                    var arrowRightLabel = new Label { Text = "\uF054", FontFamily = (Device.RuntimePlatform == "Android") ? "Font Awesome 5 Pro-Regular-400.otf#Font Awesome 5 Pro-Regular-400" : ((Device.RuntimePlatform == "iOS") ? "FontAwesome5Pro-Regular" : ""), Padding = new Thickness(0, 0, 16, 0), VerticalOptions = LayoutOptions.Center };

                    // measureUnitLabel holds the chosen value for all three kinds of row. The
                    // header label is visible only when a value is chosen, following the IsVisible
                    // flags set by the message handlers.
                    if (field.FieldName == "MeasurementUnit")
                    {
                        selectTypeLabel.Text = AppResources.MeasurementUnit;
                        selectTypeLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleMeasurementUnitLabel");
                        measureUnitLabel.SetBinding(Label.TextProperty, "SelectedMeasurementUnit.Name");
                        measureUnitLabel.SetBinding(Label.TextColorProperty, "SelectedMeasurementUnit.TextColor");
                    }
                    else if (field.FieldName == "Category")
                    {
                        selectTypeLabel.Text = AppResources.Category;
                        selectTypeLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleCategoryLabel");
                        measureUnitLabel.SetBinding(Label.TextProperty, "SelectedCategory.Name");
                        measureUnitLabel.SetBinding(Label.TextColorProperty, "SelectedCategory.TextColor");
                    }
                    else if (field.FieldName == "Tags")
                    {
                        selectTypeLabel.Text = AppResources.Tags;
                        selectTypeLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTagsLabel");
                        measureUnitLabel.SetBinding(Label.TextProperty, "SelectedTagsString.Name");
                        measureUnitLabel.SetBinding(Label.TextColorProperty, "SelectedTagsString.TextColor");
                    }

                    // The header goes in row 0, the value in row 1, and the arrow in column 1 of
                    // row 1.
                    labelGrid.Children.Add(selectTypeLabel, 0, 0);
                    labelGrid.Children.Add(measureUnitLabel, 0, 1);
                    labelGrid.Children.Add(arrowRightLabel, 1, 1);

                    labelEffectsView.Content = labelGrid;

                    labelFrame.Content = labelEffectsView;

                    fieldsStackLayout.Children.Add(labelFrame);
                }
                else if (field.FieldName == "Image")
                {
                    var imageFrame = new Frame
                    {
                        Padding = new Thickness(0),
                        HasShadow = false,
                        CornerRadius = (float)Application.Current.Resources["DefaultControlCornerRadius"]
                    };

                    // The picture spans all three columns of the top row. The bottom row holds
                    // either the add button, or the change and remove buttons side by side,
                    // switched by HasNoImage and HasImage.
                    var imageGrid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        BackgroundColor = Color.White,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        }
                    };

                    itemImage = new Image
                    {
                        Aspect = Aspect.AspectFill,
                        HeightRequest = 194,
                    };
                    itemImage.SetBinding(Image.SourceProperty, "ImageSource");
                    itemImage.SetBinding(Image.IsVisibleProperty, "HasImage");
                    var imageTapGestureRecognizer = new TapGestureRecognizer();
                    // Tapping the picture opens the platform preview of the stored image path.
                    imageTapGestureRecognizer.Tapped += imageTapGestureRecognizer_Tapped;
                    itemImage.GestureRecognizers.Add(imageTapGestureRecognizer);
                    imageGrid.Children.Add(itemImage, 0, 0);
                    Grid.SetColumnSpan(itemImage, 3);

                    var addImageButton = new SfButton
                    {
                        Text = AppResources.AddImage.ToUpper(),
                        Style = (Style)Application.Current.Resources["SecondaryOutlinedButton"]
                    };
                    addImageButton.SetBinding(SfButton.IsVisibleProperty, "HasNoImage");
                    addImageButton.Clicked += AddImageButton_Clicked;
                    imageGrid.Children.Add(addImageButton, 0, 1);
                    Grid.SetColumnSpan(addImageButton, 3);

                    var changeImageButton = new Button
                    {
                        Text = AppResources.ChangeImage.ToUpper(),
                        BackgroundColor = (Color)Application.Current.Resources["OnPrimaryColor"],
                        TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                        Margin = new Thickness(8)
                    };
                    changeImageButton.SetBinding(SfButton.IsVisibleProperty, "HasImage");
                    // The change button reuses AddImageButton_Clicked, so changing an image goes
                    // through the same permission and editor steps as adding one.
                    changeImageButton.Clicked += AddImageButton_Clicked;
                    imageGrid.Children.Add(changeImageButton, 0, 1);

                    var removeImageButton = new Button
                    {
                        Text = AppResources.RemoveImage.ToUpper(),
                        BackgroundColor = (Color)Application.Current.Resources["OnPrimaryColor"],
                        TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                        Margin = new Thickness(0, 8)
                    };
                    removeImageButton.SetBinding(SfButton.IsVisibleProperty, "HasImage");
                    removeImageButton.Clicked += ImageRemoveButton_Clicked;
                    imageGrid.Children.Add(removeImageButton, 1, 1);

                    imageFrame.Content = imageGrid;

                    fieldsStackLayout.Children.Add(imageFrame);
                }
                else if (field.FieldName == "PredefinedQuantity")
                {
                    var predefinedQuantityInputLayout = new SfTextInputLayout();
                    predefinedQuantityInputLayout.Hint = AppResources.PredefinedQuantity;
                    //Predefined quantity field entry
                    predefinedQuantityEntry = new Entry
                    {
                        ReturnType = ReturnType.Next,
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                        Keyboard = Keyboard.Numeric
                    };
                    // predefinedQuantityEntry_Focused selects the whole quantity text when the
                    // entry gains focus.
                    predefinedQuantityEntry.Focused += predefinedQuantityEntry_Focused;
                    predefinedQuantityEntry.SetBinding(Entry.TextProperty, field.FieldName);
                    predefinedQuantityInputLayout.InputView = predefinedQuantityEntry;

                    fieldsStackLayout.Children.Add(predefinedQuantityInputLayout);
                }
            }
        }

        /// <summary>
        /// Returns the order value for one field key. A configured field that is used gets its
        /// index in the saved list, and one marked unused returns null so LoadFields drops it. A
        /// field absent from the list gets the counter value passed in. When the same key appears
        /// more than once, the first match decides.
        /// </summary>
        private ItemFieldOrder SetField(string fieldName, List<ItemField> fieldsConfiguration, int notInConfigCounter)
        {
            var field = fieldsConfiguration.Where(f => f.FieldName == fieldName).FirstOrDefault();

            if (field != null)
            {
                if (field.IsUsed)
                {
                    return new ItemFieldOrder { FieldName = fieldName, Order = fieldsConfiguration.IndexOf(field) };
                }
                else
                {
                    return null;
                }

            }
            else
            {
                //Field is not saved in configuration. Order it after the configured fields
                return new ItemFieldOrder { FieldName = fieldName, Order = notInConfigCounter };
            }
        }
        #endregion
    }
}
