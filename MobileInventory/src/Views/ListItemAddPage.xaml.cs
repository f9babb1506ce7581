/*
 * Builds the page for adding an item to a list, identified by the optional listItemId and listId.
 * It resets the static control lists it shares with ListAddPage and ItemAddPage, binds a new
 * ListItemAddViewModel and builds the view. It then subscribes to MessagingCenter messages through
 * which the view model, the selection pages, the auto-save popup and the calculator drive
 * navigation, focus and view-model state. DataWedge scanning is attached only on a Zebra device
 * with the preference on. The isFromSave and newItemBeforeSaveConfirmationBarcode fields carry
 * state from the message that opens the auto-save popup to the message that answers it.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemAddPage : ContentPage
    {
        /// <summary>
        /// Static, so one set is shared by every instance of this page. The constructor gives each
        /// list a fresh empty instance, and FocusFirstCustomField reads the first element of
        /// MyEntries.
        /// </summary>
        public static List<MyEntry> MyEntries;
        public static List<MyLabel> MyLabels;
        public static List<CustomNullableDatePicker> MyDatePickers;
        public static List<MySfButton> MySfButtons;

        public bool IsItemNull;
        /// <summary>
        /// Stored when OpenItemAutoSaveOptionPopupItemAdd arrives with a barcode, and passed to
        /// AddNewItem when the popup answers with SaveItemAccordingToSelectedItemAdd.
        /// </summary>
        private string newItemBeforeSaveConfirmationBarcode;
        private bool isNavigation = false;
        private int? listItemId;
        /// <summary>
        /// Set to true by each category, tag, measurement-unit and item selection handler below.
        /// </summary>
        private bool isFromSelect = false;
        /// <summary>
        /// Picks the popup's outcome: true calls SaveNewItem, false calls AddNewItem with the
        /// stored barcode.
        /// </summary>
        private bool isFromSave = false;

        private ISoftwareKeyboardService _softwarekeyboardservice;
        private IDataWedgeScanner _dataWedgeScanner;
        /// <summary>
        /// Set to true when ReinitializeEntries arrives while DataWedge is active.
        /// </summary>
        private bool _acceptScannedBarcode;
        private bool _customEntryFocused;
        private int _focusedCustomEntryIndex;

        private Entry barcodeEntry;
        private Entry nameEntry;
        private Entry codeEntry;
        private CustomNumericEntry priceEntry;
        private Entry stockEntry;
        private Editor noteEntry;
        private Syncfusion.XForms.Buttons.SfButton noteEntryClearButton;
        private Entry predefinedQuantityEntry;

        public ListItemAddPage(ObservableCollection<ListItemDisplay> listItems, int? listItemId = null, int? listId = null)
        {
            _softwarekeyboardservice = App.Softwarekeyboardservice;
            this.listItemId = listItemId;

            // Each static list is replaced here, and the matching lists of ListAddPage and
            // ItemAddPage are set to null, so only this page's set stays referenced.
            MyEntries = new List<MyEntry>();

            if (ListAddPage.MyEntries != null)
            {
                ListAddPage.MyEntries = null;
            }

            if (ItemAddPage.MyEntries != null)
            {
                ItemAddPage.MyEntries = null;
            }

            MyLabels = new List<MyLabel>();

            if (ListAddPage.MyLabels != null)
            {
                ListAddPage.MyLabels = null;
            }

            if (ItemAddPage.MyLabels != null)
            {
                ItemAddPage.MyLabels = null;
            }

            MyDatePickers = new List<CustomNullableDatePicker>();

            if (ListAddPage.MyDatePickers != null)
            {
                ListAddPage.MyDatePickers = null;
            }

            if (ItemAddPage.MyDatePickers != null)
            {
                ItemAddPage.MyDatePickers = null;
            }	

            MySfButtons = new List<MySfButton>();

            if (ListAddPage.MySfButtons != null)
            {
                ListAddPage.MySfButtons = null;
            }

            if (ItemAddPage.MySfButtons != null)
            {
                ItemAddPage.MySfButtons = null;
            }

            // The view model is assigned before InitializeComponent so XAML bindings resolve
            // against it as the view is built. LoadFields runs after, once the named controls
            // exist.
            BindingContext = new ListItemAddViewModel(listItems, listItemId, listId);
            InitializeComponent();
            LoadFields();
            // Selects the whole quantity text on focus. It is deferred to the main thread so the
            // selection is applied after the focus event completes. Example: text "12" gives
            // CursorPosition 0 and SelectionLength 2; empty or null text gives length 0.
            quantityEntry.Focused += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    quantityEntry.CursorPosition = 0;
                    quantityEntry.SelectionLength = !string.IsNullOrEmpty(quantityEntry.Text) ? quantityEntry.Text.Length : 0;
                });
            };

            // The scanner is fetched and hooked only here. Later handlers test _dataWedgeScanner
            // for null to know whether this happened.
            if (App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
            {
                _dataWedgeScanner = DependencyService.Get<IDataWedgeScanner>();
                _dataWedgeScanner.EnableIntentScanning();
                _dataWedgeScanner.OnScanDataCollected += HandleOnScanDataCollected;
            }

            // Also rerun by the ReinitializeEntries and ReloadCustomFieldsItemAdd handlers, so
            // entry setup must tolerate repeated calls.
            InitializeEntries();

            MessagingCenter.Subscribe<ListItemAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "PopItemAddPage", async (obj) =>
            {
                // CleanUp runs first. The modal pop then happens only when this page type is on
                // top, so some other modal is never removed.
                CleanUp();

                if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.LastOrDefault() is ListItemAddPage)
                {
                    await Navigation.PopModalAsync();
                }
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "PushCustomFieldAddPage", async (obj) =>
            {
                // IsNavigating is cleared only after the push completes.
                await Navigation.PushModalAsync(new CustomFieldAddPage(null, true, false));
                (BindingContext as ListItemAddViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "FocusFirstCustomField", (obj) =>
            {
                // First() expects MyEntries to hold at least one entry when this message is sent.
                MyEntries.First().SetFocusMyEntry();
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "NoItem", (obj) =>
            {
                IsItemNull = true;
            });

            MessagingCenter.Subscribe<ListItemAddViewModel, string>(this, "OpenItemAutoSaveOptionPopupItemAdd", (obj, barcode) =>
            {
                // A non-null barcode selects the AddNewItem path for that barcode. A null barcode
                // selects the SaveNewItem path and leaves any earlier stored barcode in place.
                if (barcode != null)
                {
                    newItemBeforeSaveConfirmationBarcode = barcode;
                    isFromSave = false;
                }
                else
                {
                    isFromSave = true;
                }

                bool isItemEdit = false;
                Navigation.PushPopupAsync(new ItemAutoSaveOptionPopupPage(barcode, isItemEdit));
            });

            // Always takes the SaveNewItem path, whatever barcode is given; the barcode is only
            // passed to the popup.
            MessagingCenter.Subscribe<ListItemAddViewModel, string>(this, "OpenItemAutoSaveOptionPopupItemAddSaveNew", (obj, barcode) =>
            {
                isFromSave = true;

                bool isItemEdit = false;
                Navigation.PushPopupAsync(new ItemAutoSaveOptionPopupPage(barcode, isItemEdit));
            });

            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedItemAdd", async (obj) =>
            {
                // isFromSave is reset only after a save, so the next popup answer defaults to
                // AddNewItem unless a new message sets it again.
                if (isFromSave)
                {
                    (BindingContext as ListItemAddViewModel).SaveNewItem();
                    isFromSave = false;
                }
                else
                {
                    (BindingContext as ListItemAddViewModel).AddNewItem(newItemBeforeSaveConfirmationBarcode);
                }

                // Closes the popup only when one is open, because PopPopupAsync is not called on
                // an empty stack.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Navigation.PopPopupAsync();
                }
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "SelectFirstItemFromDbItemAdd", (obj) =>
            {
                // Selects the first database item, or null when ItemsFromDb is empty.
                itemsFromDbCollectionView.SelectedItem = (BindingContext as ListItemAddViewModel).ItemsFromDb.FirstOrDefault();
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "ReinitializeEntries", (obj) =>
            {
                // Entries are rebuilt, the search entry releases focus, and then the configured
                // field receives focus. The scanner resumes only if it was hooked in the
                // constructor.
                InitializeEntries();
                searchEntry.Unfocus();
                FocusFieldSelectedToBeFocusedOnNewListItem();

                if (_dataWedgeScanner != null && App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge())
                {
                    _acceptScannedBarcode = true;
                    Helpers.Classes.DataWedgeHelpers.ResumeScanner();
                }
            });

            MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "CategorySelected", async (obj, selectedCategory) =>
            {
                (BindingContext as ListItemAddViewModel).SelectedCategory = selectedCategory;
                (BindingContext as ListItemAddViewModel).IsVisibleCategoryLabel = selectedCategory.CategoryId.HasValue ? true : false;
                // Category labels show only when the chosen category has an id. The modal is
                // popped only if more than one modal is stacked and the picker is on top, so this
                // page stays open.
                isFromSelect = true;

                if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack.LastOrDefault() is CategorySelectPage)
                {
                    await Navigation.PopModalAsync();
                }
            });

            MessagingCenter.Subscribe<TagSelectPage, List<TagDisplay>>(this, "TagsSelected", async (obj, selectedTags) =>
            {
                // An empty selection restores the grey "Tags" placeholder and an empty list
                // instead of building a name string.
                if (selectedTags.Count > 0)
                {
                    (BindingContext as ListItemAddViewModel).SelectedTagsString = new TagDisplay() { TextColor = Color.Black };
                    (BindingContext as ListItemAddViewModel).SelectedTags = new List<TagDisplay>();

                    // Joins the names with commas. Name starts null, so the whitespace check skips
                    // the comma before the first tag, and appending to null yields the tag name.
                    // Example: tags A and B give "A,B".
                    foreach (TagDisplay selectedTag in selectedTags)
                    {
                        if (!string.IsNullOrWhiteSpace((BindingContext as ListItemAddViewModel).SelectedTagsString.Name))
                        {
                            (BindingContext as ListItemAddViewModel).SelectedTagsString.Name += ",";
                        }

                        (BindingContext as ListItemAddViewModel).SelectedTagsString.Name += selectedTag.Name;
                        (BindingContext as ListItemAddViewModel).SelectedTags.Add(new TagDisplay() { TagId = selectedTag.TagId, Name = selectedTag.Name });
                    }

                    (BindingContext as ListItemAddViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ListItemAddViewModel).SelectedTagsString = new TagDisplay() { Name = MobileInventory.Resources.AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListItemAddViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ListItemAddViewModel).IsVisibleTagsLabel = false;
                }

                isFromSelect = true;

                // Same rule as for categories: pop only the tag picker, never this page.
                if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack.LastOrDefault() is TagSelectPage)
                {
                    await Navigation.PopModalAsync();
                }
            }); 
            
            MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(this, "TagSelected", async (obj, selectedTag) =>
            {
                // A tag whose name equals the "Tags" resource text is treated as no selection,
                // which resets to the placeholder state.
                if (selectedTag.Name != MobileInventory.Resources.AppResources.Tags)
                {
                    (BindingContext as ListItemAddViewModel).SelectedTagsString = new TagDisplay() { TextColor = Color.Black };
                    (BindingContext as ListItemAddViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ListItemAddViewModel).SelectedTagsString.Name += selectedTag.Name;
                    (BindingContext as ListItemAddViewModel).SelectedTags.Add(new TagDisplay() { TagId = selectedTag.TagId, Name = selectedTag.Name });
                    (BindingContext as ListItemAddViewModel).IsVisibleTagsLabel = true;
                }
                else
                {
                    (BindingContext as ListItemAddViewModel).SelectedTagsString = new TagDisplay() { Name = MobileInventory.Resources.AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };
                    (BindingContext as ListItemAddViewModel).SelectedTags = new List<TagDisplay>();
                    (BindingContext as ListItemAddViewModel).IsVisibleTagsLabel = false;
                }

                isFromSelect = true;

                if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack.LastOrDefault() is TagSelectPage)
                {
                    await Navigation.PopModalAsync();
                }
            });

            MessagingCenter.Subscribe<MeasurementUnitsViewModel, MeasurementUnitDisplay>(this, "MeasurementUnitSelected", async (obj, selectedMeasurementUnit) =>
            {
                (BindingContext as ListItemAddViewModel).SelectedMeasurementUnit = selectedMeasurementUnit;
                (BindingContext as ListItemAddViewModel).IsVisibleMeasurementUnitLabel = selectedMeasurementUnit.MeasurementUnitId.HasValue ? true : false;
                // The unit label shows only when the chosen unit has an id.
                isFromSelect = true;

                if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack.LastOrDefault() is MeasurementUnitsPage)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // Delegates the chosen item to the view model's tap command, then pops ItemsPage under
            // the same modal-stack check.
            MessagingCenter.Subscribe<ItemsViewModel, ItemDisplay>(this, "ListDetailItemSelectedItemAdd", async (obj, selectedItem) =>
            {
                (BindingContext as ListItemAddViewModel).ExecuteSelectItemFromDbOnTapCommand(selectedItem);
                isFromSelect = true;

                if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack.LastOrDefault() is ItemsPage)
                {
                    await Navigation.PopModalAsync();
                }
            });

            // The view model reloads its custom fields first, so InitializeEntries then works on
            // the new set.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "ReloadCustomFieldsItemAdd", obj =>
            {
                (BindingContext as ListItemAddViewModel).ReloadCustomFields();

                InitializeEntries();
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "OpenCameraSearch", obj =>
            {
                OpenBarcodeScanner();
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "FocusSearchEntry", obj =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // In keyboard mode with the search placeholder shown, only the virtual
                    // keyboard is enabled. Otherwise the page switches to scan mode, with the
                    // placeholder depending on whether DataWedge is in use.
                    if (Helpers.Classes.PreferencesHelpers.GetDefaultInputMethod() == InputMethod.Keyboard.ToString() && searchEntry.Placeholder == MobileInventory.Resources.AppResources.BatchSearchItem)
                    {
                        searchEntry.ShowVirtualKeyboardOnFocus = true;
                    }
                    else
                    {
                        searchEntry.Placeholder = (App.IsZebraDevice && Helpers.Classes.PreferencesHelpers.GetUseDataWedge() ?
                            MobileInventory.Resources.AppResources.WaitingForScan : MobileInventory.Resources.AppResources.BatchScanItem);
                        keyboardScannerToggleButton.Text = "\uF11C";
                        (BindingContext as ListItemAddViewModel).IsScanMode = true;
                    }
                    // Focus is requested in both branches, after the placeholder and mode are set.
                    searchEntry.Focus();
                });
            });

            // The same message name is sent by both the popup and the view model, so each sender
            // gets its own subscription with the same action.
            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableDataWedgeScanner", obj =>
            {
                Helpers.Classes.DataWedgeHelpers.ResumeScanner();
            });

            MessagingCenter.Subscribe<ListItemAddViewModel>(this, "ReenableDataWedgeScanner", obj =>
            {
                Helpers.Classes.DataWedgeHelpers.ResumeScanner();
            });

            // The double is turned into text with ToString(), which uses the current culture, so
            // 2.5 may become "2.5" or "2,5".
            MessagingCenter.Subscribe<Helpers.Controls.Calculator, double>(this, "CalculatorResult", (obj, result) =>
            {
                (BindingContext as ListItemAddViewModel).Quantity = result.ToString();
            });
        }
    }
}
