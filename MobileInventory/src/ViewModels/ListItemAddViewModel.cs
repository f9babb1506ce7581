/*
 * Backs the form for adding an entry to a stock-count list or editing one, with each value held in
 * a bindable property. The constructor calls InitialLoad, which fills the form from the stored
 * entry in edit mode or from defaults in add mode, and builds the CustomFields collection. Text
 * typed into the search box goes through the SearchText setter to SearchItems. That method runs a
 * debounced lookup into ItemsFromDb. AddSelectedItem, ExecuteSelectItemFromDbOnTapCommand or
 * AddScannedItem then copies a catalogue item into the form, and a miss goes to AddNewItem.
 * ExecuteSaveNewItemCommand validates and then updates the edited entry, inserts or sums an entry
 * for a picked item, or hands an unknown item to SaveNewItem. Every save changes the shared
 * listItems collection in place and builds card text with SetItemCardFields, which needs
 * LoadItemsCardFieldsCustomLayout to have run first.
 */
using MobileInventory.Data;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels.BaseViewModels;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// View model for adding or editing one entry of a stock-count list. It reaches its page only
    /// through MessagingCenter messages sent with itself as sender. It reaches storage through
    /// services resolved from DependencyService on each call.
    /// </summary>
    public class ListItemAddViewModel : INotifyPropertyChanged
    {
        //Properties
        int itemId;
        /// <summary>
        /// Backing fields for the bindable properties below. Quantity, stock, price and predefined
        /// quantity are kept as the text in the entries, not as numbers. They are turned into
        /// decimals only when a save runs, so a half-typed value never fails while the user is
        /// still editing.
        /// </summary>
        string barcode;
        bool isBarcodeEntryEmpty;
        string name;
        bool isNameEntryEmpty;
        string code;
        bool isCodeEntryEmpty;
        string measurementUnit;
        string quantity;
        bool isQuantityEntryEmpty;
        string stock;
        string price;
        string note;
        string predefinedQuantity;
        /// <summary>
        /// One display entry per item custom field, in the order the custom-fields service returns
        /// them, with CustomFieldIndex equal to the position. InitialLoad fills it and
        /// ReloadCustomFields appends to it. The pick paths, AddNewItem and ResetFields overwrite
        /// each CFValue, and every save path stores each non-null CFValue as a row.
        /// </summary>
        public ObservableCollection<CustomFieldDisplay> CustomFields { get; set; }
        bool hasCustomFields;
        /// <summary>
        /// Return key type for the last standard entry. Every assignment in this class sets Next,
        /// and only when at least one custom field exists, so once custom fields appear the key
        /// keeps leading to them instead of finishing the form.
        /// </summary>
        ReturnType lastEntryReturnType;
        /// <summary>
        /// Current search results. SearchItems puts a new collection here on every run and raises
        /// the change itself, because this auto-property does not notify. The initializer lets the
        /// Count checks in AddSelectedItem work before the first search.
        /// </summary>
        public ObservableCollection<ItemDisplay> ItemsFromDb { get; set; } = new ObservableCollection<ItemDisplay>();
        string mainButtonText;
        string titleText;
        /// <summary>
        /// Text of the search box. Its setter is the only place in this class that starts
        /// SearchItems, so any new value starts a search, including the null written after each
        /// pick.
        /// </summary>
        string searchText;
        bool isVisibleClearBatchSearch;
        bool isVisibleOtherBatchSearch;
        /// <summary>
        /// Shows the batch result list. It becomes true after any non-empty search outside scan
        /// mode, even one that found nothing, and every pick or scan sets it back to false.
        /// </summary>
        bool isBatchSearchActive;
        bool areItemsFromDbLoading;
        bool isVisibleCategoryLabel;
        bool isVisibleTagsLabel;
        bool isVisibleMeasurementUnitLabel;
        /// <summary>
        /// Read once from preferences at the end of the constructor, so a preference changed while
        /// the page is open has no effect on it.
        /// </summary>
        bool isCameraFabVisible;
        /// <summary>
        /// Category shown on the form. The grey placeholder carries no CategoryId. The saves store
        /// only CategoryId, so the placeholder is stored the same way as having no category at all,
        /// as null.
        /// </summary>
        CategoryDisplay selectedCategory;
        /// <summary>
        /// Tag objects gathered while a stored tag string is parsed. Nothing in this class removes
        /// entries, so picks made one after another add to the same list. The saves store
        /// SelectedTagsString.Name, not this list.
        /// </summary>
        public List<TagDisplay> SelectedTags = new List<TagDisplay>();
        /// <summary>
        /// Holds the selected tags as one comma-joined Name, or the Tags resource text shown grey
        /// as a placeholder. The saves tell the two apart only by comparing Name with that resource
        /// text.
        /// </summary>
        TagDisplay selectedTagsString;
        /// <summary>
        /// Unit shown on the form. A save stores the unit's Name, and only when the display carries
        /// a MeasurementUnitId. Both the grey placeholder and a unit known only by name therefore
        /// save as no unit.
        /// </summary>
        MeasurementUnitDisplay selectedMeasurementUnit;
        bool notEdit;
        /// <summary>
        /// Next until an item is picked or declared unknown, Done afterwards. The constructor is
        /// the only place that assigns Next, so after the first pick the quantity key stays Done
        /// for the life of the page, resets included.
        /// </summary>
        ReturnType quantityReturnType;
        /// <summary>
        /// True while a search is in its debounce delay or loading results. AddSelectedItem waits
        /// while it is true, so Enter cannot act on stale results.
        /// </summary>
        bool isSearching;
        /// <summary>
        /// Currency symbol of the device culture, for display next to the price. The constructor
        /// writes this field directly rather than the property, so no change notification is raised
        /// for it at that point.
        /// </summary>
        string localCurrency;
        /// <summary>
        /// When true, lookups treat the whole text as one exact code and return at most one item,
        /// instead of running a keyword search. Nothing in this class assigns it.
        /// </summary>
        bool isScanMode;
        /// <summary>
        /// True after a 14-digit numeric code has been converted; reset after every pick.
        /// </summary>
        bool isGtin14Barcode;
        /// <summary>
        /// Sort key for each possible card field, with a null element standing for a field that the
        /// saved layout hides. LoadItemsCardFieldsCustomLayout rebuilds the whole list each time it
        /// runs.
        /// </summary>
        public List<ItemsCardFieldOrder> ItemsCardFieldsOrders { get; set; } = new List<ItemsCardFieldOrder>();
        List<ScannerSearchByField> scannerSearchByFields { get; set; } = new List<ScannerSearchByField>();
        /// <summary>
        /// Result highlighted in the batch list, read by AddSelectedItem whenever ItemsFromDb has
        /// entries. Within this class it is only ever set to null, after a pick.
        /// </summary>
        ItemDisplay selectedItemFromDb;
        /// <summary>
        /// Local copy of stored custom field rows for list entries. Edit mode replaces it with the
        /// rows of the edited entry, and each successful insert or update in the save paths adds or
        /// changes a row. SetItemCardFields can then show values without another query.
        /// </summary>
        List<ListItemCustomField> _listItemCustomFields = new List<ListItemCustomField>();

        /// <summary>
        /// Each setter raises PropertyChanged only on a real change. Display objects such as
        /// SelectedCategory get a new instance every time, so they always notify.
        /// </summary>
        public int ItemId
        {
            get => itemId;
            set
            {
                if (value != itemId)
                {
                    itemId = value;
                    OnPropertyChanged(nameof(ItemId));
                }
            }
        }
        public string Barcode
        {
            get => barcode;
            set
            {
                if (value != barcode)
                {
                    barcode = value;
                    OnPropertyChanged(nameof(Barcode));
                    // Keeps the empty flag in step with typing, so the required-field highlight
                    // clears as soon as text is entered.
                    IsBarcodeEntryEmpty = string.IsNullOrEmpty(barcode);
                }
            }
        }
        public bool IsBarcodeEntryEmpty
        {
            get => isBarcodeEntryEmpty;
            set
            {
                if (isBarcodeEntryEmpty != value)
                {
                    isBarcodeEntryEmpty = value;
                    OnPropertyChanged(nameof(IsBarcodeEntryEmpty));
                }
            }
        }
        public string Name
        {
            get => name;
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                    IsNameEntryEmpty = string.IsNullOrEmpty(name);
                }
            }
        }
        public bool IsNameEntryEmpty
        {
            get => isNameEntryEmpty;
            set
            {
                if (isNameEntryEmpty != value)
                {
                    isNameEntryEmpty = value;
                    OnPropertyChanged(nameof(IsNameEntryEmpty));
                }
            }
        }
        public string Code
        {
            get => code;
            set
            {
                if (value != code)
                {
                    code = value;
                    OnPropertyChanged(nameof(Code));
                    IsCodeEntryEmpty = string.IsNullOrEmpty(code);
                }
            }
        }
        public bool IsCodeEntryEmpty
        {
            get => isCodeEntryEmpty;
            set
            {
                if (isCodeEntryEmpty != value)
                {
                    isCodeEntryEmpty = value;
                    OnPropertyChanged(nameof(IsCodeEntryEmpty));
                }
            }
        }
        public string MeasurementUnit
        {
            get => measurementUnit;
            set
            {
                if (value != measurementUnit)
                {
                    measurementUnit = value;
                    OnPropertyChanged(nameof(MeasurementUnit));
                }
            }
        }
        public string Quantity
        {
            get => quantity;
            set
            {
                if (value != quantity)
                {
                    quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                    // Only null counts as missing. An empty string passes validation and is saved
                    // as quantity 0.
                    IsQuantityEntryEmpty = quantity == null;
                }
            }
        }
        public bool IsQuantityEntryEmpty
        {
            get => isQuantityEntryEmpty;
            set
            {
                if (isQuantityEntryEmpty != value)
                {
                    isQuantityEntryEmpty = value;
                    OnPropertyChanged(nameof(IsQuantityEntryEmpty));
                }
            }
        }
        public string Stock
        {
            get => stock;
            set
            {
                if (value != stock)
                {
                    stock = value;
                    OnPropertyChanged(nameof(Stock));
                }
            }
        }
        public string Price
        {
            get => price;
            set
            {
                if (value != price)
                {
                    price = value;
                    OnPropertyChanged(nameof(Price));
                }
            }
        }
        public string Note
        {
            get => note;
            set
            {
                if (value != note)
                {
                    note = value;
                    OnPropertyChanged(nameof(Note));
                }
            }
        }
        public string PredefinedQuantity
        {
            get => predefinedQuantity;
            set
            {
                if (value != predefinedQuantity)
                {
                    predefinedQuantity = value;
                    OnPropertyChanged(nameof(PredefinedQuantity));
                }
            }
        }
        /// <summary>
        /// Decides what Enter on the last standard entry does. Every assignment in this class sets
        /// true, so once custom fields have been found the field stays true for the page's
        /// lifetime.
        /// </summary>
        public bool HasCustomFields
        {
            get => hasCustomFields;
            set
            {
                if (value != hasCustomFields)
                {
                    hasCustomFields = value;
                    OnPropertyChanged(nameof(HasCustomFields));
                }
            }
        }
        public ReturnType LastEntryReturnType
        {
            get => lastEntryReturnType;
            set
            {
                if (value != lastEntryReturnType)
                {
                    lastEntryReturnType = value;
                    OnPropertyChanged(nameof(LastEntryReturnType));
                }
            }
        }
        /// <summary>
        /// Set once in the constructor to the upper-cased Save text. Nothing else in this class
        /// changes it.
        /// </summary>
        public string MainButtonText
        {
            get => mainButtonText;
            set
            {
                if (mainButtonText != value)
                {
                    mainButtonText = value;
                    OnPropertyChanged(nameof(MainButtonText));
                }
            }
        }
        /// <summary>
        /// Add or edit title. InitialLoad picks it from whether a list item id was passed in.
        /// </summary>
        public string TitleText
        {
            get => titleText;
            set
            {
                if (titleText != value)
                {
                    titleText = value;
                    OnPropertyChanged(nameof(TitleText));
                }
            }
        }
        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // Every change of the text starts a search. The clear button and the other
                    // batch-search buttons are never shown together.
                    IsVisibleClearBatchSearch = !string.IsNullOrEmpty(searchText);
                    IsVisibleOtherBatchSearch = string.IsNullOrEmpty(searchText) ? true : false;
                    SearchItems();
                }
            }
        }
        /// <summary>
        /// After a SearchText change this is always the opposite of IsVisibleOtherBatchSearch. The
        /// pick paths set both again, so the clear button hides before the text is cleared.
        /// </summary>
        public bool IsVisibleClearBatchSearch
        {
            get => isVisibleClearBatchSearch;
            set
            {
                if (isVisibleClearBatchSearch != value)
                {
                    isVisibleClearBatchSearch = value;
                    OnPropertyChanged(nameof(IsVisibleClearBatchSearch));
                }
            }
        }
        public bool IsVisibleOtherBatchSearch
        {
            get => isVisibleOtherBatchSearch;
            set
            {
                if (isVisibleOtherBatchSearch != value)
                {
                    isVisibleOtherBatchSearch = value;
                    OnPropertyChanged(nameof(IsVisibleOtherBatchSearch));
                }
            }
        }
        public bool IsBatchSearchActive
        {
            get => isBatchSearchActive;
            set
            {
                if (isBatchSearchActive != value)
                {
                    isBatchSearchActive = value;
                    OnPropertyChanged(nameof(IsBatchSearchActive));
                }
            }
        }
        public bool AreItemsFromDbLoading
        {
            get => areItemsFromDbLoading;
            set
            {
                if (areItemsFromDbLoading != value)
                {
                    areItemsFromDbLoading = value;
                    OnPropertyChanged(nameof(AreItemsFromDbLoading));
                }
            }
        }
        public bool IsVisibleCategoryLabel
        {
            get => isVisibleCategoryLabel;
            set
            {
                if (isVisibleCategoryLabel != value)
                {
                    isVisibleCategoryLabel = value;
                    OnPropertyChanged(nameof(IsVisibleCategoryLabel));
                }
            }
        }
        public bool IsVisibleTagsLabel
        {
            get => isVisibleTagsLabel;
            set
            {
                if (isVisibleTagsLabel != value)
                {
                    isVisibleTagsLabel = value;
                    OnPropertyChanged(nameof(IsVisibleTagsLabel));
                }
            }
        }
        public bool IsVisibleMeasurementUnitLabel
        {
            get => isVisibleMeasurementUnitLabel;
            set
            {
                if (isVisibleMeasurementUnitLabel != value)
                {
                    isVisibleMeasurementUnitLabel = value;
                    OnPropertyChanged(nameof(IsVisibleMeasurementUnitLabel));
                }
            }
        }
        public bool IsCameraFabVisible
        {
            get => isCameraFabVisible;
            set
            {
                if (isCameraFabVisible != value)
                {
                    isCameraFabVisible = value;
                    OnPropertyChanged(nameof(IsCameraFabVisible));
                }
            }
        }
        /// <summary>
        /// InitialLoad and the pick paths assign a real category only when the category read
        /// succeeds. A failed read therefore keeps whatever was selected before, including a
        /// category left from an earlier pick.
        /// </summary>
        public CategoryDisplay SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (selectedCategory != value)
                {
                    selectedCategory = value;
                    OnPropertyChanged(nameof(SelectedCategory));
                }
            }
        }
        public TagDisplay SelectedTagsString
        {
            get => selectedTagsString;
            set
            {
                if (selectedTagsString != value)
                {
                    selectedTagsString = value;
                    OnPropertyChanged(nameof(SelectedTagsString));
                }
            }
        }
        /// <summary>
        /// As with the category, a failed unit read keeps the previous selection, which may be the
        /// unit of an earlier pick or the default unit from add mode.
        /// </summary>
        public MeasurementUnitDisplay SelectedMeasurementUnit
        {
            get => selectedMeasurementUnit;
            set
            {
                if (selectedMeasurementUnit != value)
                {
                    selectedMeasurementUnit = value;
                    OnPropertyChanged(nameof(SelectedMeasurementUnit));
                }
            }
        }
        public bool NotEdit
        {
            get => notEdit;
            set
            {
                if (notEdit != value)
                {
                    notEdit = value;
                    OnPropertyChanged(nameof(NotEdit));
                }
            }
        }
        public ReturnType QuantityReturnType
        {
            get => quantityReturnType;
            set
            {
                if (value != quantityReturnType)
                {
                    quantityReturnType = value;
                    OnPropertyChanged(nameof(QuantityReturnType));
                }
            }
        }
        public bool IsSearching
        {
            get => isSearching;
            set
            {
                if (isSearching != value)
                {
                    isSearching = value;
                    OnPropertyChanged(nameof(IsSearching));
                }
            }
        }
        public string LocalCurrency
        {
            get => localCurrency;
            set
            {
                if (localCurrency != value)
                {
                    localCurrency = value;
                    OnPropertyChanged(nameof(LocalCurrency));
                }
            }
        }
        public bool IsScanMode
        {
            get => isScanMode;
            set
            {
                if (isScanMode != value)
                {
                    isScanMode = value;
                    OnPropertyChanged(nameof(IsScanMode));
                }
            }
        }
        /// <summary>
        /// Read only by AddScannedItem, which passes it to the quantity helper. AddSelectedItem and
        /// the tap path set it back to false without reading it.
        /// </summary>
        public bool IsGtin14Barcode
        {
            get => isGtin14Barcode;
            set
            {
                if (isGtin14Barcode != value)
                {
                    isGtin14Barcode = value;
                    OnPropertyChanged(nameof(IsGtin14Barcode));
                }
            }
        }
        public ItemDisplay SelectedItemFromDb
        {
            get => selectedItemFromDb;
            set
            {
                if (selectedItemFromDb != value)
                {
                    selectedItemFromDb = value;
                    OnPropertyChanged(nameof(SelectedItemFromDb));
                }
            }
        }

        //Commands
        public Command CancelAddNewItemCommand { get; set; }
        /// <summary>
        /// Each command is created in the constructor and its lambda only forwards to the matching
        /// Execute method, so all behaviour lives in those methods.
        /// </summary>
        public Command SaveNewItemCommand { get; set; }
        public Command LastEntryReturnCommand { get; set; }
        public Command AddCustomFieldCommand { get; set; }
        public Command SelectItemFromDbOnReturnCommand { get; set; }
        public Command SelectItemFromDbOnTapCommand { get; set; }
        public Command CameraSearchCommand { get; set; }
        public Command QuantityReturnCommand { get; set; }

        public bool IsNavigating = false;
        /// <summary>
        /// Set by InitialLoad when a list item id is given. It selects the update branch in
        /// ExecuteSaveNewItemCommand, and it stops SaveNewItem from showing the auto-save options.
        /// </summary>
        public bool IsEdit = false;
        /// <summary>
        /// Id of the list being counted. InitialLoad reads it with .Value in edit mode, so opening
        /// an edit needs both an entry id and a list id.
        /// </summary>
        private int? listId;
        /// <summary>
        /// Replaced on every SearchItems call; only the latest run holds an uncancelled token.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// True once the form holds a catalogue pick. ExecuteSaveNewItemCommand uses it to choose
        /// between linking the entry to that item and saving an unknown item through SaveNewItem.
        /// AddNewItem and ResetFields set it back to false.
        /// </summary>
        private bool isItemFromDb;
        /// <summary>
        /// True means the next save of an unknown item still has to go through the auto-save
        /// options.
        /// </summary>
        private bool shouldCheckAutoSaveOptions;
        /// <summary>
        /// The list page's own collection, held by reference. Inserting, moving or changing a card
        /// here shows on that page at once, without a message.
        /// </summary>
        private ObservableCollection<ListItemDisplay> listItems;
        /// <summary>
        /// The list entry as read when the edit page opened. The edit save reads the entry again
        /// and updates that fresh copy; this object only supplies ListItemId and ItemId.
        /// </summary>
        private ListItem _listItem;

        /// <summary>
        /// listItems is the collection shown on the list page. Saves insert, move and update cards
        /// in it directly, newest at index 0. A null listItemId opens add mode, and every save path
        /// reads listId.Value.
        /// </summary>
        public ListItemAddViewModel(ObservableCollection<ListItemDisplay> listItems, int? listItemId, int? listId)
        {
            //Set Properties
            this.listItems = listItems;
            this.listId = listId;
            // ToUpper uses the current culture's casing rules.
            MainButtonText = AppResources.Save.ToUpper();
            // Created before InitialLoad runs, because InitialLoad adds to this collection.
            CustomFields = new ObservableCollection<CustomFieldDisplay>();
            IsVisibleOtherBatchSearch = true;
            IsVisibleCategoryLabel = false;
            IsVisibleTagsLabel = false;
            // Starts true so the first save of an unknown item in add mode goes through the option
            // check in SaveNewItem.
            shouldCheckAutoSaveOptions = true;
            // With Next, Enter on the quantity entry does nothing until an item is picked or
            // declared unknown; see ExecuteQuantityReturnCommand.
            QuantityReturnType = ReturnType.Next;
            IsBatchSearchActive = false;
            localCurrency = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            // InitialLoad is async void and is not awaited. The constructor returns, and the
            // commands below are assigned, while its service calls are still pending. Any
            // exception it throws cannot be caught here.
            InitialLoad(listItemId);

            //Set Commands
            CancelAddNewItemCommand = new Command(() => { ExecuteCancelAddNewItemCommand(); });
            SaveNewItemCommand = new Command(() => { ExecuteSaveNewItemCommand(); });
            LastEntryReturnCommand = new Command(() => { ExecuteLastEntryReturnCommand(); });
            AddCustomFieldCommand = new Command(() => { ExecuteAddCustomFieldCommand(); });
            SelectItemFromDbOnReturnCommand = new Command(() => { ExecuteSelectItemFromDbOnReturnCommand(); });
            // The tap command takes the tapped result as its parameter. The return command instead
            // reads SelectedItemFromDb.
            SelectItemFromDbOnTapCommand = new Command<ItemDisplay>((tappedItem) => { ExecuteSelectItemFromDbOnTapCommand(tappedItem); });
            CameraSearchCommand = new Command(() => { ExecuteCameraSearchCommand(); });
            QuantityReturnCommand = new Command(() => { ExecuteQuantityReturnCommand(); });

            IsCameraFabVisible = PreferencesHelpers.GetShowCameraFabOnListItemAdd();
        }

        /// <summary>
        /// Configures the viewmodel.
        /// </summary>
        /// <param name="listItemId"></param>
        public async void InitialLoad(int? listItemId)
        {
            // A list item id means edit mode, where the form is filled from the stored entry.
            // Without one the form starts empty with the default unit and placeholders.
            if (listItemId != null)
            {
                TitleText = string.Format(AppResources.EditWithParameter, AppResources.Item);
                IsEdit = true;

                // A failed read or a null result leaves only the title and IsEdit set. Nothing
                // else is loaded and no error is shown.
                var getListItemResponse = await DependencyService.Get<IListsService>().GetListItem(listId.Value, listItemId.Value);
                if (getListItemResponse.ResponseType == ResponseType.Success)
                {
                    _listItem = getListItemResponse.ResponseObject != null ? (ListItem)getListItemResponse.ResponseObject : null;
                    if (_listItem != null)
                    {
                        // Reads the catalogue item the entry points to, by the ItemId stored on
                        // the entry.
                        var getItemResponse = await DependencyService.Get<IItemsService>().GetItem(_listItem.ItemId);
                        if (getItemResponse.ResponseType != ResponseType.Success)
                        {
                            // If the catalogue item cannot be read, the form stays empty apart
                            // from the title and IsEdit.
                            return;
                        }
                        // Stock and predefined quantity come from the catalogue item; the other
                        // fields come from the list entry's own copy.
                        Stock = getItemResponse.ResponseObject != null ? ((Item)getItemResponse.ResponseObject).Stock.ToString() : null;
                        PredefinedQuantity = getItemResponse.ResponseObject != null ? ((Item)getItemResponse.ResponseObject).PredefinedQuantity.ToString() : null;

                        // These assignments go through the setters, so the empty flags follow
                        // them. A null value equals the field's initial null, so that setter does
                        // nothing and its flag stays false rather than showing a required
                        // highlight.
                        Name = _listItem.ItemName;
                        Barcode = _listItem.ItemBarcode;
                        // Written with the current culture's ToString. On a culture with a decimal
                        // comma, 1.5 shows as "1,5", which the save path reads back as 1.5.
                        Quantity = _listItem.Quantity.ToString();
                        Code = _listItem.ItemCode;
                        // Price, like quantity above, is written with the current culture's
                        // ToString. On save a comma is turned into a point before parsing, so
                        // either decimal mark reads back to the same number.
                        Price = _listItem.ItemPrice.ToString();
                        Note = _listItem.ItemNote;

                        // The entry stores its unit by name. A name the unit service no longer
                        // knows is shown without an id.
                        if (_listItem.ItemMeasurementUnit != null)
                        {
                            // The unit is looked up by the name stored on the entry, because the
                            // entry keeps no unit id.
                            var getMeasurementUnitResponse = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnit(_listItem.ItemMeasurementUnit);
                            if (getMeasurementUnitResponse.ResponseType == ResponseType.Success)
                            {
                                var measurementUnit = getMeasurementUnitResponse.ResponseObject != null ? (MeasurementUnit)getMeasurementUnitResponse.ResponseObject : null;
                                if (measurementUnit != null)
                                {
                                    SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = measurementUnit.MeasurementUnitId, Name = measurementUnit.Name, TextColor = Color.Black };
                                }
                                else
                                {
                                    // The read succeeded but found no unit of that name, so the
                                    // stored name is shown as it is, with no id.
                                    SelectedMeasurementUnit = new MeasurementUnitDisplay { Name = _listItem.ItemMeasurementUnit, TextColor = Color.Black };
                                }

                                // If the unit lookup fails, SelectedMeasurementUnit stays unset.
                                IsVisibleMeasurementUnitLabel = true;
                            }
                        }
                        else
                        {
                            // The resource text acts as a placeholder. Save paths store null for
                            // it because it has no id.
                            SelectedMeasurementUnit = new MeasurementUnitDisplay
                            {
                                Name = AppResources.MeasurementUnit,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleMeasurementUnitLabel = false;
                        }

                        if (_listItem.ItemCategoryId != null)
                        {
                            // Looked up by the category id stored on the entry. A failed read
                            // leaves SelectedCategory unset and the label hidden.
                            var getCategoryResponse = await DependencyService.Get<ICategoriesService>().GetCategory(_listItem.ItemCategoryId.Value);
                            if (getCategoryResponse.ResponseType == ResponseType.Success)
                            {
                                var category = getCategoryResponse.ResponseObject != null ? (Category)getCategoryResponse.ResponseObject : null;
                                // A missing category gives a display with no id and no name, which
                                // saves as null.
                                SelectedCategory = new CategoryDisplay { CategoryId = category?.CategoryId, Name = category?.Name, TextColor = Color.Black };
                                IsVisibleCategoryLabel = true;
                            }
                        }
                        else
                        {
                            SelectedCategory = new CategoryDisplay
                            {
                                Name = AppResources.Category,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleCategoryLabel = false;
                        }

                        // Tags are stored as one comma-separated string of names.
                        if (_listItem.ItemTags != null)
                        {
                            // The tag service receives the whole stored comma-separated string and
                            // returns the matching tags.
                            var getTagsResponse = await DependencyService.Get<ITagsService>().GetTags(_listItem.ItemTags);
                            if (getTagsResponse.ResponseType == ResponseType.Success)
                            {
                                var tags = (List<Tag>)getTagsResponse.ResponseObject;
                                // Name starts as null. C# string concatenation treats null as
                                // empty, so the first += gives just the first tag's name.
                                SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                                foreach (var tag in tags)
                                {
                                    // Adds a comma only between names, e.g. tags "a" and "b" give
                                    // "a,b".
                                    if (!string.IsNullOrWhiteSpace(SelectedTagsString.Name))
                                    {
                                        SelectedTagsString.Name += ",";
                                    }
                                    SelectedTagsString.Name += tag?.Name;
                                    // Each tag's id and name are also kept as an object in
                                    // SelectedTags.
                                    SelectedTags.Add(new TagDisplay { TagId = tag?.TagId, Name = tag?.Name });
                                }
                                IsVisibleTagsLabel = true;
                            }
                        }
                        else
                        {
                            SelectedTagsString = new TagDisplay
                            {
                                Name = AppResources.Tags,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleTagsLabel = false;
                        }

                        var getCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
                        // Rows already stored for this entry, one per custom field that has a
                        // value.
                        var getListItemCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetListItemCustomFields(_listItem.ListItemId);
                        // Both reads must succeed. Otherwise no custom fields are shown for the
                        // entry, and the last entry saves directly.
                        if (getCustomFieldsResponse.ResponseType == ResponseType.Success && getListItemCustomFieldsResponse.ResponseType == ResponseType.Success)
                        {
                            var customFields = (List<CustomField>)getCustomFieldsResponse.ResponseObject;
                            // Replaces the cache with this entry's stored rows. The edit save then
                            // updates them, and SetItemCardFields reads them for the card text.
                            _listItemCustomFields = (List<ListItemCustomField>)getListItemCustomFieldsResponse.ResponseObject;
                            // With no custom fields defined, HasCustomFields stays false, so Enter
                            // on the last standard entry saves at once.
                            if (customFields.Count > 0)
                            {
                                HasCustomFields = true;
                                // Next lets the last standard entry move on to the custom fields.
                                // ExecuteLastEntryReturnCommand then sends focus there instead of
                                // saving.
                                LastEntryReturnType = ReturnType.Next;
                                // CustomFieldIndex is the position in CustomFields, in the order
                                // the service returns.
                                var counter = 0;
                                foreach (var customField in customFields)
                                {
                                    var isDatePicker = false;
                                    var isEntry = false;
                                    var isNumeric = false;
                                    // Date fields use a date picker, Number fields a numeric
                                    // keyboard, and any other type a text entry. Exactly one of
                                    // the three flags is set.
                                    Keyboard keyboard;
                                    if (customField.Type == CustomFieldType.Date)
                                    {
                                        isDatePicker = true;
                                        keyboard = Keyboard.Text;
                                    }
                                    else if (customField.Type == CustomFieldType.Number)
                                    {
                                        isNumeric = true;
                                        keyboard = Keyboard.Numeric;
                                    }
                                    else
                                    {
                                        isEntry = true;
                                        keyboard = Keyboard.Text;
                                    }
                                    // Null when the list item has no value for this field. If
                                    // there are several rows, the first one wins.
                                    var value = _listItemCustomFields.Where(i => i.CustomFieldId == customField.CustomFieldId).Select(i => i.Value).FirstOrDefault();

                                    // Each Add raises the collection's own change event. CFValue
                                    // carries the stored text for this entry, or null.
                                    CustomFields.Add(
                                        new CustomFieldDisplay
                                        {
                                            CustomFieldId = customField.CustomFieldId,
                                            Name = customField.Name,
                                            Keyboard = keyboard,
                                            IsEntry = isEntry,
                                            IsDatePicker = isDatePicker,
                                            IsNumeric = isNumeric,
                                            IsScannable = customField.IsScannable,
                                            CustomFieldIndex = counter,
                                            CFValue = value
                                        });
                                    counter++;
                                }

                                // Raised again because the collection instance itself is
                                // unchanged.
                                OnPropertyChanged(nameof(CustomFields));
                            }
                        }
                    }
                }
            }
            else
            {
                // NotEdit is set only in add mode and stays false in edit mode.
                NotEdit = true;
                // Add mode. IsEdit keeps its initial false, so the save paths for new entries
                // apply.
                TitleText = string.Format(AppResources.AddWithParameter, AppResources.Item);

                // Add mode preselects the default unit. If that read fails, no unit is selected
                // and none is saved.
                var measurementUnit = await DependencyService.Get<IMeasurementUnitsService>().GetDefaultMeasurementUnit();
                if (measurementUnit.ResponseType == ResponseType.Success)
                {
                    var responseObject = measurementUnit.ResponseObject != null ? (MeasurementUnit)measurementUnit.ResponseObject : null;
                    // A successful read that returns no default unit gives a display with no id
                    // and no name, which saves as no unit.
                    SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = responseObject?.MeasurementUnitId, Name = responseObject?.Name, TextColor = Color.Black };
                    IsVisibleMeasurementUnitLabel = true;
                }

                // Category and tags start as grey placeholders, and the saves store them as null.
                SelectedCategory = new CategoryDisplay
                {
                    Name = AppResources.Category,
                    TextColor = Color.FromHex("9E9E9E")
                };
                IsVisibleCategoryLabel = false;
                SelectedTagsString = new TagDisplay
                {
                    Name = AppResources.Tags,
                    TextColor = Color.FromHex("9E9E9E")
                };
                IsVisibleTagsLabel = false;

                // In add mode every custom field starts without a value. Values are filled in only
                // when an item is picked.
                var getCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
                if (getCustomFieldsResponse.ResponseType == ResponseType.Success)
                {
                    var customFields = (List<CustomField>)getCustomFieldsResponse.ResponseObject;
                    if (customFields.Count > 0)
                    {
                        HasCustomFields = true;
                        LastEntryReturnType = ReturnType.Next;
                        var counter = 0;
                        // Same type mapping as in edit mode: Date uses a picker, Number uses a
                        // numeric entry, and any other type uses a text entry.
                        foreach (var customField in customFields)
                        {
                            var isDatePicker = false;
                            var isEntry = false;
                            var isNumeric = false;
                            Keyboard keyboard;
                            if (customField.Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                keyboard = Keyboard.Text;
                            }
                            else if (customField.Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(
                                new CustomFieldDisplay
                                {
                                    CustomFieldId = customField.CustomFieldId,
                                    Name = customField.Name,
                                    Keyboard = keyboard,
                                    IsEntry = isEntry,
                                    IsDatePicker = isDatePicker,
                                    IsNumeric = isNumeric,
                                    IsScannable = customField.IsScannable,
                                    CustomFieldIndex = counter,
                                    CFValue = null
                                });
                            counter++;
                        }

                        OnPropertyChanged(nameof(CustomFields));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of items from db.
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public async Task<List<ItemDisplay>> LoadItemsFromDb(string searchText, string[] searchKeywords)
        {
            // Returns a list in every case, never null. It is empty when a lookup fails, when no
            // import configuration exists, or when nothing matches.
            var itemsList = new List<ItemDisplay>();

            // The preference chooses the source. With it on, the SQL database named by the default
            // import configuration is read through ISqlService. With it off, the local catalogue
            // is read through IItemsService.
            if (PreferencesHelpers.GetSearchItemsDirectlyOnDb())
            {
                // Without a default configuration, or when reading it fails, the result stays
                // empty and no message is shown.
                var configresponse = await DependencyService.Get<IConfigurationsService>().GetDefaultImportSqlConfiguration();
                if (configresponse.ResponseType == ResponseType.Success)
                {
                    var defaultConfig = configresponse.ResponseObject != null ? (Configuration)configresponse.ResponseObject : null;
                    if (defaultConfig != null)
                    {
                        // Scan mode asks for the one item whose code matches the text. Otherwise a
                        // text search may return many items.
                        if (IsScanMode)
                        {
                            var getItemResponse = await DependencyService.Get<ISqlService>().GetItem(defaultConfig, searchText);
                            if (getItemResponse.ResponseType == ResponseType.Success)
                            {
                                var item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                                if (item != null)
                                {
                                    // The display name falls back to the barcode and then to the
                                    // code. Example: an item with an empty name, a null barcode
                                    // and code A-17 is listed as A-17.
                                    itemsList.Add(
                                            new ItemDisplay
                                            {
                                                ItemId = item.ItemId,
                                                Name = !string.IsNullOrEmpty(item.Name) ? item.Name : !string.IsNullOrEmpty(item.Barcode) ? item.Barcode : item.Code,
                                                Barcode = item.Barcode,
                                                Code = item.Code,
                                                MeasurementUnit = item.MeasurementUnit,
                                                Note = item.Note,
                                                PredefinedQuantity = item.PredefinedQuantity,
                                                Price = item.Price,
                                                Stock = item.Stock,
                                                CategoryId = item.CategoryId,
                                                Tags = item.Tags,
                                                BackgroundColor = Color.White,
                                                IconBackgroundColor = Color.WhiteSmoke,
                                                Image = "\uF03E",
                                                IsSelected = false,
                                                NotSelected = true
                                            });
                                }
                            }
                        }
                        else
                        {
                            // The external search receives the search text as typed.
                            // searchKeywords is passed on only on the local search path.
                            var getItemsResponse = await DependencyService.Get<ISqlService>().GetItems(defaultConfig, searchText);
                            if (getItemsResponse.ResponseType == ResponseType.Success)
                            {

                                // External results are capped at the configured result count;
                                // local results are not capped here.
                                foreach (var item in ((List<Item>)getItemsResponse.ResponseObject).Take(PreferencesHelpers.GetNumberOfResultsOnSearch()))
                                {
                                    // Each external result becomes a white, unselected display
                                    // entry, mapped the same way as in the scan case.
                                    itemsList.Add(
                                                    new ItemDisplay
                                                    {
                                                        ItemId = item.ItemId,
                                                        Name = !string.IsNullOrEmpty(item.Name) ? item.Name : !string.IsNullOrEmpty(item.Barcode) ? item.Barcode : item.Code,
                                                        Barcode = item.Barcode,
                                                        Code = item.Code,
                                                        MeasurementUnit = item.MeasurementUnit,
                                                        Note = item.Note,
                                                        PredefinedQuantity = item.PredefinedQuantity,
                                                        Price = item.Price,
                                                        Stock = item.Stock,
                                                        CategoryId = item.CategoryId,
                                                        Tags = item.Tags,
                                                        BackgroundColor = Color.White,
                                                        IconBackgroundColor = Color.WhiteSmoke,
                                                        Image = "\uF03E",
                                                        IsSelected = false,
                                                        NotSelected = true
                                                    });
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (IsScanMode)
                {
                    // Local lookup by the text as a whole code. When this runs from a search, any
                    // GTIN-14 conversion has already replaced the text in SearchItems.
                    var response = await DependencyService.Get<IItemsService>().GetItemByScanner(searchText);
                    if (response.ResponseType == ResponseType.Success)
                    {
                        var item = response.ResponseObject != null ? (Item)response.ResponseObject : null;
                        if (item != null)
                        {
                            itemsList.Add
                                (
                                    new ItemDisplay
                                    {
                                        ItemId = item.ItemId,
                                        Name = !string.IsNullOrEmpty(item.Name) ? item.Name : !string.IsNullOrEmpty(item.Barcode) ? item.Barcode : item.Code,
                                        Barcode = item.Barcode,
                                        Code = item.Code,
                                        Price = item.Price,
                                        Note = item.Note,
                                        Stock = item.Stock,
                                        PredefinedQuantity = item.PredefinedQuantity,
                                        MeasurementUnit = item.MeasurementUnit,
                                        CategoryId = item.CategoryId,
                                        Tags = item.Tags,
                                        BackgroundColor = Color.White,
                                        IconBackgroundColor = Color.WhiteSmoke,
                                        Image = "\uF03E",
                                        IsSelected = false,
                                        NotSelected = true
                                    }
                                );
                        }
                    }
                }
                else
                {
                    // Local search gets the lowercased keywords, while the external search gets
                    // the raw text.
                    var response = await DependencyService.Get<IItemsService>().GetItems(searchKeywords);
                    // A failed local search returns the empty list.
                    if (response.ResponseType == ResponseType.Success)
                    {
                        foreach (var item in (List<Item>)response.ResponseObject)
                        {
                            itemsList.Add
                                (
                                    new ItemDisplay
                                    {
                                        ItemId = item.ItemId,
                                        Name = !string.IsNullOrEmpty(item.Name) ? item.Name : !string.IsNullOrEmpty(item.Barcode) ? item.Barcode : item.Code,
                                        Barcode = item.Barcode,
                                        Code = item.Code,
                                        Price = item.Price,
                                        Note = item.Note,
                                        Stock = item.Stock,
                                        PredefinedQuantity = item.PredefinedQuantity,
                                        MeasurementUnit = item.MeasurementUnit,
                                        CategoryId = item.CategoryId,
                                        Tags = item.Tags,
                                        BackgroundColor = Color.White,
                                        IconBackgroundColor = Color.WhiteSmoke,
                                        Image = "\uF03E",
                                        IsSelected = false,
                                        NotSelected = true
                                    }
                                );
                        }
                    }
                }
            }

            return itemsList;
        }

        /// <summary>
        /// Reloads Custom Fields.
        /// </summary>
        public async void ReloadCustomFields()
        {
            // Reads the item custom fields again and adds those not yet on screen. Entries already
            // shown keep their values.
            var getCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
            if (getCustomFieldsResponse.ResponseType == ResponseType.Success)
            {
                var customFields = (List<CustomField>)getCustomFieldsResponse.ResponseObject;
                // With no custom fields from the service nothing changes, even when some are still
                // shown.
                if (customFields.Count > 0)
                {
                    // Set before either branch below, so both switch on even when no entry is
                    // added.
                    HasCustomFields = true;
                    LastEntryReturnType = ReturnType.Next;
                    // An empty collection is built from scratch, with indices starting at 0.
                    if (CustomFields.Count == 0)
                    {
                        // Starting from an empty collection, indices begin at 0, so
                        // CustomFieldIndex equals the position in the collection.
                        var counter = 0;
                        foreach (var customField in customFields)
                        {
                            var isDatePicker = false;
                            var isEntry = false;
                            var isNumeric = false;
                            Keyboard keyboard;
                            if (customField.Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                keyboard = Keyboard.Text;
                            }
                            else if (customField.Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(
                                new CustomFieldDisplay
                                {
                                    CustomFieldId = customField.CustomFieldId,
                                    Name = customField.Name,
                                    Keyboard = keyboard,
                                    IsEntry = isEntry,
                                    IsDatePicker = isDatePicker,
                                    IsNumeric = isNumeric,
                                    IsScannable = customField.IsScannable,
                                    CustomFieldIndex = counter,
                                    CFValue = null
                                });
                            counter++;
                        }

                        OnPropertyChanged(nameof(CustomFields));
                    }
                    else if (customFields.Last().CustomFieldId != CustomFields.Last().CustomFieldId)
                    {
                        // IndexOf on the last element gives Count - 1, so appending starts at the
                        // first service entry not yet shown. Example: 3 fields on screen and 5
                        // from the service gives lastIndex 2, and entries 3 and 4 are added with
                        // CustomFieldIndex 3 and 4. If the service now has fewer fields than the
                        // screen, the loop adds nothing.
                        var lastIndex = CustomFields.IndexOf(CustomFields.Last());
                        var counter = lastIndex + 1;
                        // This branch runs only when the last service id differs from the last
                        // shown id. With equal last ids nothing is appended, whatever differs
                        // before them. The loop reads the service list by position, so the new
                        // entries are the ones after the shown count.
                        for (int i = lastIndex + 1; i < customFields.Count; i++)
                        {
                            var isDatePicker = false;
                            var isEntry = false;
                            var isNumeric = false;
                            Keyboard keyboard;
                            if (customFields[i].Type == CustomFieldType.Date)
                            {
                                isDatePicker = true;
                                keyboard = Keyboard.Text;
                            }
                            else if (customFields[i].Type == CustomFieldType.Number)
                            {
                                isNumeric = true;
                                keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                isEntry = true;
                                keyboard = Keyboard.Text;
                            }

                            CustomFields.Add(
                                new CustomFieldDisplay
                                {
                                    CustomFieldId = customFields[i].CustomFieldId,
                                    Name = customFields[i].Name,
                                    Keyboard = keyboard,
                                    IsEntry = isEntry,
                                    IsDatePicker = isDatePicker,
                                    IsNumeric = isNumeric,
                                    IsScannable = customFields[i].IsScannable,
                                    CustomFieldIndex = counter,
                                    CFValue = null
                                });
                            counter++;
                        }

                        // Raised once, after the whole batch of Add calls.
                        OnPropertyChanged(nameof(CustomFields));
                    }
                }
            }
        }

        /// <summary>
        /// Closes ListItemAdd page.
        /// </summary>
        public void ExecuteCancelAddNewItemCommand()
        {
            // Only asks the page to close. No form value is saved or cleared here.
            MessagingCenter.Send(this, "PopItemAddPage");
        }

        /// <summary>
        /// Saves a list item.
        /// </summary>
        public async void ExecuteSaveNewItemCommand()
        {
            // Nothing is parsed or stored unless a quantity is present and at least one of name,
            // barcode or code is filled.
            if (ValidateRequiredFields())
            {
                // Before parsing, each comma is replaced by a point and the text is read with
                // en-US rules. So "12,50" and "12.50" both give 12.5, whatever the device culture.
                // Text with both separators, e.g. "1.234,50", becomes "1.234.50", fails to parse
                // and leaves 0. Null and empty text also give 0.
                var numberStyle = NumberStyles.AllowCurrencySymbol | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign | NumberStyles.AllowTrailingWhite;
                // Three paths follow. Edit updates the stored entry, a catalogue pick inserts or
                // sums an entry, and anything else is an unknown item handled by SaveNewItem.
                if (IsEdit)//Edit
                {
                    var itemStock = 0M;
                    var itemPredefinedQuantity = 0M;
                    // itemStock and itemPredefinedQuantity stay 0 when the catalogue item cannot
                    // be read. They are used for the card text at the end.
                    var getItemResponse = await DependencyService.Get<IItemsService>().GetItem(_listItem.ItemId);
                    // The catalogue item is read to obtain stock and predefined quantity for the
                    // card text built at the end of this path.
                    if (getItemResponse.ResponseType == ResponseType.Success)
                    {
                        var item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                        if (item != null)
                        {
                            itemStock = 0M;
                            // With en-US rules a sign, surrounding spaces and the dollar sign are
                            // accepted. Example: "-3" gives -3 and " $4.20 " gives 4.2. Any other
                            // currency symbol makes the parse fail, which gives 0.
                            decimal.TryParse(stock?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemStock);
                            item.Stock = itemStock;
                            itemPredefinedQuantity = 0M;
                            decimal.TryParse(predefinedQuantity?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPredefinedQuantity);
                            item.PredefinedQuantity = itemPredefinedQuantity;
                        }
                    }

                    // The list item is read again, and the edits are applied to that copy rather
                    // than to _listItem loaded at start.
                    var getListItemResponse = await DependencyService.Get<IListsService>().GetListItem(listId.Value, _listItem.ListItemId);
                    // If this read fails or returns null, nothing is saved and the page stays open
                    // without a message.
                    if (getListItemResponse.ResponseType == ResponseType.Success)
                    {
                        var listItem = getListItemResponse.ResponseObject != null ? (ListItem)getListItemResponse.ResponseObject : null;
                        if (listItem != null)
                        {
                            var listItemQuantity = 0M;
                            decimal.TryParse(quantity?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out listItemQuantity);
                            var saveListItem = true;
                            // Above App.MaxQuantity the user must confirm. Answering No cancels
                            // the whole save and leaves the page open with the entered values.
                            if (listItemQuantity > App.MaxQuantity)
                            {
                                // DisplayAlert returns true when Yes is chosen. App.MaxQuantity is
                                // shown with N0, as a whole number with group separators.
                                if (!await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Warning, string.Format(AppResources.QuantityOverMax, App.MaxQuantity.ToString("N0")), AppResources.Yes, AppResources.No))
                                {
                                    saveListItem = false;
                                }
                            }
                            if (saveListItem)
                            {
                                // The fresh copy takes the form's values. Values the form does not
                                // edit, such as the image path, keep what is stored.
                                listItem.Quantity = listItemQuantity;
                                listItem.ItemName = name;
                                listItem.ItemBarcode = barcode;
                                listItem.ItemCode = code;
                                // Only a unit with an id is stored, by its name. The placeholder
                                // and a unit known only by name both save as null.
                                listItem.ItemMeasurementUnit = selectedMeasurementUnit?.MeasurementUnitId == null ? null : selectedMeasurementUnit.Name;
                                var itemPrice = 0M;
                                decimal.TryParse(price?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPrice);
                                listItem.ItemPrice = itemPrice;
                                listItem.ItemNote = note;
                                // Only the id is stored, so the placeholder and a missing category
                                // both give null.
                                listItem.ItemCategoryId = selectedCategory?.CategoryId;
                                // The tag placeholder is recognised by its exact resource text.
                                // Any other text, including an empty string, is stored as the tag
                                // list.
                                listItem.ItemTags = selectedTagsString != null && selectedTagsString.Name != AppResources.Tags ? selectedTagsString.Name : null;

                                var updateListItemResponse = await DependencyService.Get<IListsService>().UpdateListItem(listItem);
                                if (updateListItemResponse.ResponseType == ResponseType.Success)
                                {
                                    // Finds this entry's card by id in the shared collection.
                                    var listItemInList = listItems.Where(l => l.ListItemId == listItem.ListItemId).FirstOrDefault();
                                    // Custom fields, card text and navigation run only when the
                                    // entry is present in the shared listItems collection.
                                    // Otherwise the list item is updated and the page stays open.
                                    if (listItemInList != null)
                                    {
                                        // Only quantity and name go onto the card. The name is the
                                        // raw ItemName, without the barcode or code fallback used
                                        // when cards are created, so an emptied name leaves the
                                        // card title empty.
                                        listItemInList.Quantity = listItem.Quantity;
                                        listItemInList.Name = listItem.ItemName;
                                        // Runs one lookup and one write for each field that has a
                                        // value, in CustomFields order.
                                        foreach (var customField in CustomFields)
                                        {
                                            if (customField != null)
                                            {
                                                // Fields with a null value are skipped, so a field
                                                // cleared to null keeps its stored value.
                                                if (customField.CFValue != null)
                                                {
                                                    // Updates when a row exists for this list item and
                                                    // field, and inserts otherwise.
                                                    var getListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().GetListItemCustomField(listItem.ListItemId, customField.CustomFieldId);
                                                    if (getListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                                    {
                                                        var listItemCustomField = getListItemCustomFieldResponse.ResponseObject != null ? (ListItemCustomField)getListItemCustomFieldResponse.ResponseObject : null;
                                                        // A row already exists for this entry and field, so
                                                        // its value is overwritten in place.
                                                        if (listItemCustomField != null)
                                                        {
                                                            listItemCustomField.Value = customField.CFValue;
                                                            var updateListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().UpdateListItemCustomField(listItemCustomField);
                                                            if (updateListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                                            {
                                                                // Keeps the cache in step with the stored row, so
                                                                // the card text built below shows the new value.
                                                                _listItemCustomFields.Where(l => l.CustomFieldId == listItemCustomField.CustomFieldId).FirstOrDefault().Value = customField.CFValue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // No row exists yet, so a new one is created linking
                                                            // this entry and field.
                                                            listItemCustomField = new ListItemCustomField
                                                            {
                                                                CustomFieldId = customField.CustomFieldId,
                                                                ListItemId = listItem.ListItemId,
                                                                Value = customField.CFValue
                                                            };
                                                            var insertListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().InsertListItemCustomField(listItemCustomField);
                                                            if (insertListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                                            {
                                                                // The new row joins the cache so that
                                                                // SetItemCardFields can find it.
                                                                _listItemCustomFields.Add(listItemCustomField);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Built after all custom field writes, so the card text
                                        // already reflects the new values.
                                        listItemInList.ItemFields = await SetItemCardFields(listItem, itemStock, itemPredefinedQuantity);
                                        // The id is sent as int? so the message has the same
                                        // argument type as in the add path, where it can be null.
                                        // MessagingCenter only delivers to subscribers registered
                                        // for that argument type.
                                        MessagingCenter.Send(this, "FinishListItemAdd", listItem.ListItemId as int?);
                                        // FinishListItemAdd is sent before the page is asked to
                                        // close.
                                        MessagingCenter.Send(this, "PopItemAddPage");
                                    }
                                }
                            }
                        }
                    }
                }
                else if (isItemFromDb)
                { 
                    var itemPredefinedQuantity = 0M;
                    decimal.TryParse(stock?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPredefinedQuantity);
                    var itemStock = 0M;
                    decimal.TryParse(price?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemStock);
                    var itemPrice = 0M;
                    decimal.TryParse(predefinedQuantity?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPrice);
                    // This branch handles a form filled from a catalogue pick. itemItemId and
                    // itemImagePath describe that item's local catalogue row. They stay 0 and null
                    // when the row cannot be read.
                    var itemItemId = 0;
                    string itemImagePath = null;
                    // Items found directly in the external database have no local catalogue row.
                    // For them, itemItemId stays 0 and no image path is taken.
                    if (!PreferencesHelpers.GetSearchItemsDirectlyOnDb())
                    {
                        // itemId holds the id copied in by the last pick.
                        var getItemResponse = await DependencyService.Get<IItemsService>().GetItem(itemId);
                        if (getItemResponse.ResponseType == ResponseType.Success)
                        {
                            var item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                            if (item != null)
                            {
                                itemItemId = item.ItemId;
                                itemImagePath = item.ImagePath;
                            }
                        }
                    }

                    var listItemQuantity = 0M;
                    // The same comma-to-point and en-US rules as in the edit path.
                    decimal.TryParse(quantity?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out listItemQuantity);
                    var saveListItem = true;
                    if (listItemQuantity > App.MaxQuantity)
                    {
                        // Answering No skips saving, the FinishListItemAdd message and the reset.
                        // The form keeps the entered values.
                        if (!await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Warning, string.Format(AppResources.QuantityOverMax, App.MaxQuantity.ToString("N0")), AppResources.Yes, AppResources.No))
                        {
                            saveListItem = false;
                        }
                    }
                    if (saveListItem)
                    {
                        ListItem existingListItem = null;
                        ServiceResponse getListItemResponse;
                        // With the external database, the existing entry is matched by barcode;
                        // otherwise it is matched by catalogue item id.
                        if (PreferencesHelpers.GetSearchItemsDirectlyOnDb())
                        {
                            // this.barcode is the form's barcode, which a pick fills from the
                            // item.
                            getListItemResponse = await DependencyService.Get<IListsService>().GetListItemByBarcode(listId.Value, this.barcode);
                        }
                        else
                        {
                            // Matched by the catalogue id found above.
                            getListItemResponse = await DependencyService.Get<IListsService>().GetListItemByItemId(listId.Value, itemItemId);
                        }

                        // A failed lookup leaves existingListItem null, so a new entry is inserted
                        // below.
                        if (getListItemResponse.ResponseType == ResponseType.Success)
                        {
                            existingListItem = getListItemResponse.ResponseObject != null ? (ListItem)getListItemResponse.ResponseObject : null;
                        }

                        // Reported with FinishListItemAdd below. Only a card newly created during
                        // this save sets it.
                        int? newListItemListItemId = null;

                        // Summing replaces the existing entry: it is deleted and inserted again
                        // with the added quantity, e.g. 3 already counted plus 2 entered gives 5.
                        // Without the setting, or with no existing entry, a separate entry is
                        // inserted even for the same item.
                        if (PreferencesHelpers.GetSumExistingListItemQuantity() && existingListItem != null)
                        {
                            // The card is found before the delete, while it still carries the old
                            // id.
                            var listItemInList = listItems.Where(l => l.ListItemId == existingListItem.ListItemId).FirstOrDefault();

                            // If the delete fails, nothing further changes. There is no insert and
                            // no card update, and the FinishListItemAdd below carries null.
                            var deleteListItemResponse = await DependencyService.Get<IListsService>().DeleteListItem(listId.Value, existingListItem.ListItemId);
                            if (deleteListItemResponse.ResponseType == ResponseType.Success)
                            {
                                // Sent as soon as the delete succeeds. If the insert below then
                                // fails, the entry stays removed from the list.
                                MessagingCenter.Send(this, "RemoveListItemFull", existingListItem.ListItemId);

                                // Only the quantity changes. The existing entry keeps its stored
                                // name, barcode, code, unit, price, note, category and tags, and
                                // the form's values for these are not applied.
                                existingListItem.Quantity += listItemQuantity;
                                var insertListItemResponse = await DependencyService.Get<IListsService>().InsertListItem(existingListItem);
                                if (insertListItemResponse.ResponseType == ResponseType.Success)
                                {
                                    // Custom field values go into new rows for the re-inserted
                                    // entry. Rows that belonged to the deleted entry are not
                                    // copied across here.
                                    foreach (var customField in CustomFields)
                                    {
                                        if (customField != null)
                                        {
                                            if (customField.CFValue != null)
                                            {
                                                var listItemCustomField = new ListItemCustomField
                                                {
                                                    CustomFieldId = customField.CustomFieldId,
                                                    ListItemId = existingListItem.ListItemId,
                                                    Value = customField.CFValue
                                                };
                                                var insertListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().InsertListItemCustomField(listItemCustomField);
                                                if (insertListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                                {
                                                    _listItemCustomFields.Add(listItemCustomField);
                                                }
                                            }
                                        }
                                    }

                                    // The card is on screen, so it is moved rather than rebuilt,
                                    // and its name and field text stay as they were.
                                    if (listItemInList != null)
                                    {
                                        // The card moves to the top and takes the id of the
                                        // inserted entry.
                                        listItems.Remove(listItemInList);
                                        // Example: a card showing 3 with 2 entered now shows 5.
                                        listItemInList.Quantity += listItemQuantity;
                                        listItemInList.ListItemId = existingListItem.ListItemId;
                                        // Removing the card before inserting it moves it to the
                                        // top, at index 0.
                                        listItems.Insert(0, listItemInList);
                                    }
                                    else
                                    {
                                        // The card was not on screen, so a new one is built from
                                        // the stored entry.
                                        ImageSource image = null;
                                        if (existingListItem.ItemImagePath != null)
                                        {
                                            // An image is shown only if its file is still present
                                            // on the device.
                                            if (File.Exists(existingListItem.ItemImagePath))
                                            {
                                                image = ImageSource.FromFile(existingListItem.ItemImagePath);
                                            }
                                        }

                                        // The title uses the name, then the barcode, then the
                                        // code, whichever is first non-empty.
                                        var newListItemDisplay = new ListItemDisplay
                                        {
                                            ListItemId = existingListItem.ListItemId,
                                            Name = !string.IsNullOrEmpty(existingListItem.ItemName) ? existingListItem.ItemName : !string.IsNullOrEmpty(existingListItem.ItemBarcode) ? existingListItem.ItemBarcode : existingListItem.ItemCode,
                                            Quantity = existingListItem.Quantity,
                                            BackgroundColor = Color.White,
                                            IconBackgroundColor = Color.WhiteSmoke,
                                            Image = image,
                                            IsSelected = false,
                                            NotSelected = true,
                                            TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.Ripple,
                                        };

                                        newListItemDisplay.ItemFields = await SetItemCardFields(existingListItem, itemPredefinedQuantity, itemPrice);

                                        // Newest cards go first.
                                        listItems.Insert(0, newListItemDisplay);
                                        // Only this case of the summing branch reports an id to
                                        // FinishListItemAdd.
                                        newListItemListItemId = newListItemDisplay.ListItemId;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The new entry links to the picked item through itemId and copies the
                            // form's identifiers, note, category and tags, together with the
                            // catalogue row's image path.
                            var newListItem = new ListItem
                            {
                                ListId = listId.Value,
                                ItemId = itemId,
                                Quantity = listItemQuantity,
                                ItemName = name,
                                ItemBarcode = barcode,
                                ItemCode = code,
                                ItemMeasurementUnit = selectedMeasurementUnit?.MeasurementUnitId == null ? null : selectedMeasurementUnit.Name,
                                ItemPrice = itemStock,
                                ItemNote = note,
                                ItemCategoryId = selectedCategory?.CategoryId,
                                ItemTags = selectedTagsString != null && selectedTagsString.Name != AppResources.Tags ? selectedTagsString.Name : null,
                                ItemImagePath = itemImagePath
                            };
                            // On failure no card is added and FinishListItemAdd carries null. The
                            // page still closes or resets below.
                            var insertListItemResponse = await DependencyService.Get<IListsService>().InsertListItem(newListItem);
                            if (insertListItemResponse.ResponseType == ResponseType.Success)
                            {
                                // The image comes from the catalogue row's path and is shown only
                                // if that file still exists.
                                ImageSource image = null;
                                if (newListItem.ItemImagePath != null)
                                {
                                    if (File.Exists(newListItem.ItemImagePath))
                                    {
                                        image = ImageSource.FromFile(newListItem.ItemImagePath);
                                    }
                                }

                                var listItemInList =
                                    new ListItemDisplay
                                    {
                                        ListItemId = newListItem.ListItemId,
                                        Name = !string.IsNullOrEmpty(newListItem.ItemName) ? newListItem.ItemName : !string.IsNullOrEmpty(newListItem.ItemBarcode) ? newListItem.ItemBarcode : newListItem.ItemCode,
                                        Quantity = newListItem.Quantity,
                                        BackgroundColor = Color.White,
                                        IconBackgroundColor = Color.WhiteSmoke,
                                        Image = image,
                                        IsSelected = false,
                                        NotSelected = true,
                                        TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.Ripple
                                    };

                                // Each non-null value becomes a stored row for the new entry and
                                // joins the cache before the card text is built.
                                foreach (var customField in CustomFields)
                                {
                                    if (customField != null)
                                    {
                                        if (customField.CFValue != null)
                                        {
                                            var listItemCustomField = new ListItemCustomField
                                            {
                                                CustomFieldId = customField.CustomFieldId,
                                                ListItemId = newListItem.ListItemId,
                                                Value = customField.CFValue
                                            };
                                            var insertListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().InsertListItemCustomField(listItemCustomField);
                                            if (insertListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                            {
                                                _listItemCustomFields.Add(listItemCustomField);
                                            }
                                        }
                                    }
                                }

                                listItemInList.ItemFields = await SetItemCardFields(newListItem, itemPredefinedQuantity, itemPrice);
                                // Inserted at the top only after its custom fields are stored and
                                // its text is built.
                                listItems.Insert(0, listItemInList);
                                newListItemListItemId = listItemInList.ListItemId;
                            }
                        }

                        // Null when the summed entry was already on screen, or when the insert
                        // failed.
                        MessagingCenter.Send(this, "FinishListItemAdd", newListItemListItemId);

                        // Either closes the page, or keeps it open, shows a toast and clears the
                        // form for the next entry.
                        if (PreferencesHelpers.GetCloseListItemAddOnSave())
                        {
                            // Closes the page after saving. The form values are left as they are.
                            MessagingCenter.Send(this, "PopItemAddPage");
                        }
                        else
                        {
                            // A toast confirms the save. ResetFields is async void, so this method
                            // returns before the default unit has been loaded again.
                            DependencyService.Get<IToastService>().ShowToast(AppResources.ListItemAdded);
                            ResetFields();
                        }
                    }
                }
                else
                {
                    // Neither an edit nor a catalogue pick, so the form describes an unknown item.
                    SaveNewItem();
                }
            }
            else
            {
                // ValidateRequiredFields has already set the empty flags, so the missing fields
                // are highlighted when this toast appears.
                DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
            }
        }

        /// <summary>
        /// If HasCustomFields is false, saves List Item. If not, moves keyboard to first CF Entry.
        /// </summary>
        public void ExecuteLastEntryReturnCommand()
        {
            // Reads the backing field, which holds the same value as HasCustomFields.
            if (!hasCustomFields)
            {
                ExecuteSaveNewItemCommand();
            }
            else
            {
                // The page moves focus to the first custom field. Nothing is saved.
                MessagingCenter.Send(this, "FocusFirstCustomField");
            }
        }

        /// <summary>
        /// Opens page for adding new Custom Field.
        /// </summary>
        public void ExecuteAddCustomFieldCommand()
        {
            if (!IsNavigating)
            {
                // Blocks repeated pushes from quick taps. Nothing in this class sets IsNavigating
                // back to false, so it has to be reset from outside before the page can be pushed
                // again.
                IsNavigating = true;
                MessagingCenter.Send(this, "PushCustomFieldAddPage");
            }
        }

        /// <summary>
        /// Populates fields with selected item from dropdown.
        /// </summary>
        public void ExecuteSelectItemFromDbOnReturnCommand()
        {
            // In scan mode the search text is looked up as a code directly, bypassing the result
            // list.
            if (IsScanMode)
            {
                // The search text is passed exactly as typed. AddScannedItem converts a GTIN-14
                // code itself where that applies.
                AddScannedItem(searchText);
            }
            else
            {
                AddSelectedItem();
            }
        }

        /// <summary>
        /// Populates fields with selected item from dropdown.
        /// </summary>
        async void AddSelectedItem()
        {
            // Waits for a pending debounced search, so that ItemsFromDb and SelectedItemFromDb
            // belong to the final search text. Enter pressed during the 300 ms delay would
            // otherwise act on the previous results.
            while (IsSearching)
            {
                // Polls every 50 ms with no time limit, so it waits as long as IsSearching stays
                // true.
                await Task.Delay(50);
            }

            // With results, the selected item is used, which is not necessarily the first one.
            // With no results and non-blank text, the text is taken as the code of an unknown
            // item. With blank text nothing is filled, but the search state below is still reset.
            if (ItemsFromDb.Count > 0)
            {
                QuantityReturnType = ReturnType.Done;
                // Marks the form as a catalogue pick, which sends the next save down the
                // insert-or-sum path.
                isItemFromDb = true;
                // ItemsFromDb is not empty here, so SelectedItemFromDb has to be set before Enter
                // reaches this point.
                ItemId = SelectedItemFromDb.ItemId;
                Barcode = SelectedItemFromDb.Barcode;
                Name = SelectedItemFromDb.Name;
                Code = SelectedItemFromDb.Code;
                // Only the unit text is copied here. The unit selection is set separately below,
                // from the catalogue row.
                MeasurementUnit = SelectedItemFromDb.MeasurementUnit;
                // False is passed as the first argument here; only AddScannedItem passes
                // IsGtin14Barcode.
                Quantity = QuantityHelpers.GetListItemQuatity(false, SelectedItemFromDb.PredefinedQuantity).ToString();
                // Stock and price are written with the current culture's number format.
                Stock = SelectedItemFromDb.Stock.ToString();
                Price = SelectedItemFromDb.Price.ToString();
                Note = SelectedItemFromDb.Note;
                PredefinedQuantity = SelectedItemFromDb.PredefinedQuantity.ToString();
                // Details are read from the local catalogue by id, also when the result came from
                // the external database. If that read fails, the unit, category, tags and custom
                // field values keep what the form held before.
                var getItemResponse = await DependencyService.Get<IItemsService>().GetItem(SelectedItemFromDb.ItemId);
                if (getItemResponse.ResponseType == ResponseType.Success)
                {
                    var item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                    if (item != null)
                    {
                        // Same unit, category and tag handling as in InitialLoad, but taken from
                        // the catalogue item rather than from a list entry.
                        if (item.MeasurementUnit != null)
                        {
                            var getMeasurementUnitResponse = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnit(item.MeasurementUnit);
                            if (getMeasurementUnitResponse.ResponseType == ResponseType.Success)
                            {
                                var measurementUnit = getMeasurementUnitResponse.ResponseObject != null ? (MeasurementUnit)getMeasurementUnitResponse.ResponseObject : null;
                                if (measurementUnit != null)
                                {
                                    SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = measurementUnit.MeasurementUnitId, Name = measurementUnit.Name, TextColor = Color.Black };
                                }
                                else
                                {
                                    SelectedMeasurementUnit = new MeasurementUnitDisplay { Name = item.MeasurementUnit, TextColor = Color.Black };
                                }

                                IsVisibleMeasurementUnitLabel = true;
                            }
                        }
                        else
                        {
                            SelectedMeasurementUnit = new MeasurementUnitDisplay
                            {
                                Name = AppResources.MeasurementUnit,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleMeasurementUnitLabel = false;
                        }

                        if (item.CategoryId != null)
                        {
                            var getCategoryResponse = await DependencyService.Get<ICategoriesService>().GetCategory(item.CategoryId.Value);
                            if (getCategoryResponse.ResponseType == ResponseType.Success)
                            {
                                var category = getCategoryResponse.ResponseObject != null ? (Category)getCategoryResponse.ResponseObject : null;
                                SelectedCategory = new CategoryDisplay { CategoryId = category?.CategoryId, Name = category?.Name, TextColor = Color.Black };
                                IsVisibleCategoryLabel = true;
                            }
                        }
                        else
                        {
                            SelectedCategory = new CategoryDisplay
                            {
                                Name = AppResources.Category,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleCategoryLabel = false;
                        }

                        if (item.Tags != null)
                        {
                            var getTagsResponse = await DependencyService.Get<ITagsService>().GetTags(item.Tags);
                            if (getTagsResponse.ResponseType == ResponseType.Success)
                            {
                                var tags = (List<Tag>)getTagsResponse.ResponseObject;
                                // Name starts as null, so the first tag name is not preceded by a
                                // comma.
                                SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                                foreach (var tag in tags)
                                {
                                    if (!string.IsNullOrWhiteSpace(SelectedTagsString.Name))
                                    {
                                        SelectedTagsString.Name += ",";
                                    }
                                    SelectedTagsString.Name += tag.Name;
                                    // Added to SelectedTags, which still holds tags from earlier
                                    // picks as well.
                                    SelectedTags.Add(new TagDisplay { TagId = tag.TagId, Name = tag.Name });
                                }
                                IsVisibleTagsLabel = true;
                            }
                        }
                        else
                        {
                            SelectedTagsString = new TagDisplay
                            {
                                Name = AppResources.Tags,
                                TextColor = Color.FromHex("9E9E9E")
                            };
                            IsVisibleTagsLabel = false;
                        }
                    }
                    // Stored values are read only when the form has custom fields.
                    if (CustomFields.Count > 0)
                    {
                        var getItemCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetItemCustomFields(SelectedItemFromDb.ItemId);
                        if (getItemCustomFieldsResponse.ResponseType == ResponseType.Success)
                        {
                            var itemCustomFields = (List<ItemCustomField>)getItemCustomFieldsResponse.ResponseObject;
                            foreach (var customField in CustomFields)
                            {
                                // An item with no stored values clears every field. Otherwise each
                                // field takes its row's value, and a field without a row gets null
                                // from FirstOrDefault. Either way, fields the item lacks end up
                                // cleared.
                                if (itemCustomFields.Count > 0)
                                {
                                    customField.CFValue = itemCustomFields.Where(i => i.CustomFieldId == customField.CustomFieldId).Select(i => i.Value).FirstOrDefault();
                                }
                                else
                                {
                                    customField.CFValue = null;
                                }
                            }
                            // Raised so bindings to the collection look at it again after its
                            // items were changed in place.
                            OnPropertyChanged(nameof(CustomFields));
                        }
                    }
                }
                // Sent after the copied fields are set, also when the catalogue read failed.
                MessagingCenter.Send(this, "ReinitializeEntries");
            }
            else
            {
                // Blank text with no results fills nothing, but the search state below is still
                // reset.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    QuantityReturnType = ReturnType.Done;
                    isItemFromDb = false;
                    // The error sound and toast tell the user the item is unknown before the form
                    // is prepared for it.
                    DependencyService.Get<IPlaySound>().PlayErrorSound();
                    DependencyService.Get<IToastService>().ShowToast(AppResources.NoSuchItemInDatabase);
                    // AddNewItem receives the typed text. With an auto-save option on, it keeps
                    // that text as the barcode.
                    AddNewItem(searchText);
                }
            }
            // These three run after every outcome, including blank text, so the batch list always
            // closes.
            IsBatchSearchActive = false;
            IsVisibleClearBatchSearch = false;
            IsVisibleOtherBatchSearch = true;
            // Setting SearchText to null runs SearchItems again, which empties ItemsFromDb and
            // hides the batch list. The setter skips equal values, so if the text was already null
            // no search runs.
            SearchText = null;
            IsGtin14Barcode = false;
            // Cleared last, after the fields above have been filled from it.
            SelectedItemFromDb = null;
        }

        /// <summary>
        /// Populates fields with selected item from dropdown.
        /// </summary>
        public async void ExecuteSelectItemFromDbOnTapCommand(ItemDisplay tappedItem)
        {
            // Uses the tapped item directly, so it does not wait for a pending search.
            QuantityReturnType = ReturnType.Done;
            isItemFromDb = true;
            // tappedItem has to be non-null. It is the item bound to the tapped row.
            ItemId = tappedItem.ItemId;
            Barcode = tappedItem.Barcode;
            Name = tappedItem.Name;
            Code = tappedItem.Code;
            MeasurementUnit = tappedItem.MeasurementUnit;
            Quantity = QuantityHelpers.GetListItemQuatity(false, tappedItem.PredefinedQuantity).ToString();
            Stock = tappedItem.Stock.ToString();
            Price = tappedItem.Price.ToString();
            Note = tappedItem.Note;
            PredefinedQuantity = tappedItem.PredefinedQuantity.ToString();
            // As in AddSelectedItem, details come from the local catalogue by id. A failed read
            // keeps what the form already showed for the unit, category, tags and custom fields.
            var getItemResponse = await DependencyService.Get<IItemsService>().GetItem(tappedItem.ItemId);
            if (getItemResponse.ResponseType == ResponseType.Success)
            {
                var item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                if (item != null)
                {
                    if (item.MeasurementUnit != null)
                    {
                        var getMeasurementUnitResponse = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnit(item.MeasurementUnit);
                        if (getMeasurementUnitResponse.ResponseType == ResponseType.Success)
                        {
                            var measurementUnit = getMeasurementUnitResponse.ResponseObject != null ? (MeasurementUnit)getMeasurementUnitResponse.ResponseObject : null;
                            if (measurementUnit != null)
                            {
                                SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = measurementUnit.MeasurementUnitId, Name = measurementUnit.Name, TextColor = Color.Black };
                            }
                            else
                            {
                                SelectedMeasurementUnit = new MeasurementUnitDisplay { Name = item.MeasurementUnit, TextColor = Color.Black };
                            }

                            IsVisibleMeasurementUnitLabel = true;
                        }
                    }
                    else
                    {
                        SelectedMeasurementUnit = new MeasurementUnitDisplay
                        {
                            Name = AppResources.MeasurementUnit,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleMeasurementUnitLabel = false;
                    }

                    if (item.CategoryId != null)
                    {
                        var getCategoryResponse = await DependencyService.Get<ICategoriesService>().GetCategory(item.CategoryId.Value);
                        if (getCategoryResponse.ResponseType == ResponseType.Success)
                        {
                            var category = getCategoryResponse.ResponseObject != null ? (Category)getCategoryResponse.ResponseObject : null;
                            SelectedCategory = new CategoryDisplay { CategoryId = category?.CategoryId, Name = category?.Name, TextColor = Color.Black };
                            IsVisibleCategoryLabel = true;
                        }
                    }
                    else
                    {
                        SelectedCategory = new CategoryDisplay
                        {
                            Name = AppResources.Category,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleCategoryLabel = false;
                    }

                    if (item.Tags != null)
                    {
                        var getTagsResponse = await DependencyService.Get<ITagsService>().GetTags(item.Tags);
                        if (getTagsResponse.ResponseType == ResponseType.Success)
                        {
                            var tags = (List<Tag>)getTagsResponse.ResponseObject;
                            SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                            foreach (var tag in tags)
                            {
                                if (!string.IsNullOrWhiteSpace(SelectedTagsString.Name))
                                {
                                    SelectedTagsString.Name += ",";
                                }
                                SelectedTagsString.Name += tag.Name;
                                SelectedTags.Add(new TagDisplay { TagId = tag.TagId, Name = tag.Name });
                            }
                            IsVisibleTagsLabel = true;
                        }
                    }
                    else
                    {
                        SelectedTagsString = new TagDisplay
                        {
                            Name = AppResources.Tags,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleTagsLabel = false;
                    }
                }

                // Same rule as in AddSelectedItem: a field without a stored row for this item
                // becomes null.
                if (CustomFields.Count > 0)
                {
                    var getItemCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetItemCustomFields(tappedItem.ItemId);
                    if (getItemCustomFieldsResponse.ResponseType == ResponseType.Success)
                    {
                        var itemCustomFields = (List<ItemCustomField>)getItemCustomFieldsResponse.ResponseObject;
                        foreach (var customField in CustomFields)
                        {
                            if (itemCustomFields.Count > 0)
                            {
                                customField.CFValue = itemCustomFields.Where(i => i.CustomFieldId == customField.CustomFieldId).Select(i => i.Value).FirstOrDefault();
                            }
                            else
                            {
                                customField.CFValue = null;
                            }
                        }
                        OnPropertyChanged(nameof(CustomFields));
                    }
                }
            }
            // Sent whether or not the catalogue read succeeded.
            MessagingCenter.Send(this, "ReinitializeEntries");

            IsBatchSearchActive = false;
            IsVisibleClearBatchSearch = false;
            IsVisibleOtherBatchSearch = true;
            // Setting SearchText to null starts one more SearchItems run, which empties
            // ItemsFromDb.
            SearchText = null;
            IsGtin14Barcode = false;
            SelectedItemFromDb = null;
        }

        public void ExecuteCameraSearchCommand()
        {
            // Only sends the message. No state changes here.
            MessagingCenter.Send(this, "OpenCameraSearch");
        }

        public void ExecuteQuantityReturnCommand()
        {
            // Done is set once an item is picked or declared unknown; only then does Enter on the
            // quantity save.
            if (QuantityReturnType == ReturnType.Done)
            {
                // With Next, Enter on the quantity entry does nothing here.
                ExecuteSaveNewItemCommand();
            }
        }


        public async void SearchItems()
        {
            // Each call cancels the previous run's token, which debounces typing. With keystrokes
            // 100 ms apart, every pending 300 ms delay is cancelled, and only the run started by
            // the last keystroke reaches the query. Cancellation is observed only during the delay
            // and the check after it; once past that point, a run goes on to completion.
            cancellationTokenSource?.Cancel();
            // This new source belongs to the current run. The next call to SearchItems cancels it.
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                // With empty text these keywords are never used, because the empty-text branch
                // below builds an empty result without calling LoadItemsFromDb.
                var searchKeywords = new string[] { "" };
                if (!string.IsNullOrEmpty(searchText))
                {
                    double number;
                    // The conversion needs exactly 14 characters that parse as a double under the
                    // current culture, and the GTIN-14 preference switched on. Otherwise the text
                    // is searched as typed.
                    if (searchText.Length == 14 && double.TryParse(searchText, out number) && PreferencesHelpers.GetHandleGtin14Barcodes())
                    {
                        // Assigning SearchText goes through its setter, which starts a new
                        // SearchItems run and cancels this one. The Task.Delay below then throws
                        // OperationCanceledException, and this run ends in the catch. The nested
                        // run searches with the converted code. It repeats the conversion only if
                        // that code is again 14 numeric characters.
                        SearchText = DependencyService.Get<IBarcodeService>().CalculateBarcodeFromGtin14(searchText);
                        // This is set after the nested search has started, so the flag is already
                        // true when a result is picked. AddScannedItem passes it to the quantity
                        // helper, and every pick path sets it back to false.
                        IsGtin14Barcode = true;
                    }

                    // Set only for non-empty text. The empty-text path never sets it, and it
                    // reaches the reset to false at the end.
                    IsSearching = true;
                    // Empty search text skips this delay, so clearing the field empties the result
                    // list at once.
                    await Task.Delay(300, cancellationToken);
                    // Split(null) splits on any whitespace and keeps empty entries, e.g. "Red
                    // Pen" gives "red", "", "pen". The keywords are lowercased here, so any text
                    // matched against them has to be lowercased too.
                    searchKeywords = searchText.ToLower().Split(null);
                }
                // Catches a cancellation that arrives after the delay has finished but before this
                // check.
                if (cancellationToken.IsCancellationRequested)
                {
                    IsSearching = false;
                    return;
                }

                // Nothing in this class sets AreItemsFromDbLoading. While it is true, the search
                // polls every 300 ms without the token, so a run cancelled after the check above
                // can still wait here.
                while (AreItemsFromDbLoading)
                {
                    await Task.Delay(300);
                }

                // searchText is read again after the waits, so the value it holds at this point is
                // what gets searched.
                if (!string.IsNullOrEmpty(searchText))
                {
                    // The collection is replaced rather than cleared and refilled. The explicit
                    // OnPropertyChanged below is what makes the bound list pick up the new
                    // instance.
                    ItemsFromDb = new ObservableCollection<ItemDisplay>(await LoadItemsFromDb(searchText, searchKeywords));
                }
                else
                {
                    ItemsFromDb = new ObservableCollection<ItemDisplay>();
                }

                // Raised after the swap, so the bound list shows the new collection.
                OnPropertyChanged(nameof(ItemsFromDb));
                // The batch result list is only for typed searches. In scan mode one exact match
                // is used and the list stays hidden, and empty text always hides it.
                IsBatchSearchActive = !string.IsNullOrEmpty(searchText) ? !IsScanMode : false;
                // An empty result sends no selection request, so SelectedItemFromDb keeps its
                // earlier value.
                if (ItemsFromDb.Count > 0)
                {
                    // AddSelectedItem reads SelectedItemFromDb whenever ItemsFromDb is not empty,
                    // so a selection must be in place by then. This message asks the page to
                    // select the first result.
                    MessagingCenter.Send(this, "SelectFirstItemFromDbItemAdd");

                }
                // Cleared only once the results and flags are in place, so AddSelectedItem stops
                // waiting when there is something to read.
                IsSearching = false;
            }
            catch (OperationCanceledException)
            {
                //Not a genuine exception that requires reporting, as it is handled by retriggering the evaluation.
                //Just proceed to exit this thread.
            }
            catch (Exception ex)
            {
                // Any other failure reaches the page's DisplayError handler as the exception
                // message.
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        /// <summary>
        /// True only when word contains every keyword, compared ordinally and case-sensitively. A
        /// null word gives false. An empty keyword array, or an empty keyword, matches any non-null
        /// word. Example: "red pen" with "red" and "pen" is true, and with "red" and "ink" is
        /// false.
        /// </summary>
        public static bool ContainsAll(string word, string[] keywords)
        {
            bool flag = true;
            if (word is null)
            {
                flag = false;
                return flag;
            }
            foreach (var keyword in keywords)
            {
                // keywords must be non-null and contain no null entries, because foreach and
                // string.Contains throw otherwise.
                if (!word.Contains(keyword))
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Gets Item info from scanned barcode.
        /// </summary>
        /// <param name="barcode"></param>
        public async void AddScannedItem(string barcode)
        {
            // An empty code does nothing.
            if (!string.IsNullOrEmpty(barcode))
            {
                Item item = null;
                // The external database is used only when the preference is on. The local path
                // below also handles the GTIN-14 conversion.
                if (PreferencesHelpers.GetSearchItemsDirectlyOnDb())
                {
                    // Without a default configuration the item stays null, and the code is then
                    // handled as an unknown item.
                    var defaultImportConfigurationResponse = await DependencyService.Get<IConfigurationsService>().GetDefaultImportSqlConfiguration();
                    if (defaultImportConfigurationResponse.ResponseType == ResponseType.Success)
                    {
                        var defaultImportConfiguration = defaultImportConfigurationResponse.ResponseObject != null ? (Configuration)defaultImportConfigurationResponse.ResponseObject : null;
                        if (defaultImportConfiguration != null)
                        {
                            var getItemResponse = await DependencyService.Get<ISqlService>().GetItem(defaultImportConfiguration, barcode);
                            if (getItemResponse.ResponseType == ResponseType.Success)
                            {
                                item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                            }
                        }
                    }
                }
                else
                {
                    // The GTIN-14 conversion applies only to the local catalogue. The external
                    // database is queried with the code as scanned.
                    double number;
                    if (barcode.Length == 14 && double.TryParse(barcode, out number) && PreferencesHelpers.GetHandleGtin14Barcodes())
                    {
                        barcode = DependencyService.Get<IBarcodeService>().CalculateBarcodeFromGtin14(barcode);
                        IsGtin14Barcode = true;
                    }
                    // Looks up the code, converted if it was a GTIN-14, in the local catalogue.
                    var getItemResponse = await DependencyService.Get<IItemsService>().GetItemByScanner(barcode);
                    if (getItemResponse.ResponseType == ResponseType.Success)
                    {
                        item = getItemResponse.ResponseObject != null ? (Item)getItemResponse.ResponseObject : null;
                    }
                }

                // A found item fills the form. Otherwise the code is handled as an unknown item.
                if (item != null)
                {
                    QuantityReturnType = ReturnType.Done;
                    isItemFromDb = true;
                    ItemId = item.ItemId;
                    Barcode = item.Barcode;
                    // The name is copied as stored, without the barcode or code fallback that the
                    // search results use.
                    Name = item.Name;
                    Code = item.Code;
                    // The quantity helper is told whether the code was a converted GTIN-14,
                    // whether here or earlier in SearchItems.
                    Quantity = QuantityHelpers.GetListItemQuatity(IsGtin14Barcode, item.PredefinedQuantity).ToString();
                    Stock = item.Stock.ToString();
                    Price = item.Price.ToString();
                    Note = item.Note;
                    PredefinedQuantity = item.PredefinedQuantity.ToString();
                    if (item.MeasurementUnit != null)
                    {
                        var getMeasurementUnitResponse = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnit(item.MeasurementUnit);
                        if (getMeasurementUnitResponse.ResponseType == ResponseType.Success)
                        {
                            var measurementUnit = getMeasurementUnitResponse.ResponseObject != null ? (MeasurementUnit)getMeasurementUnitResponse.ResponseObject : null;
                            // A unit the service does not know gives a display with no name and no
                            // id, which saves as null.
                            SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = measurementUnit?.MeasurementUnitId, Name = measurementUnit?.Name, TextColor = Color.Black };
                            // Shown whenever the unit read succeeds, even when it found no unit.
                            IsVisibleMeasurementUnitLabel = true;
                        }
                    }
                    else
                    {
                        SelectedMeasurementUnit = new MeasurementUnitDisplay
                        {
                            Name = AppResources.MeasurementUnit,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleMeasurementUnitLabel = false;
                    }

                    if (item.CategoryId != null)
                    {
                        var getCategoryResponse = await DependencyService.Get<ICategoriesService>().GetCategory(item.CategoryId.Value);
                        if (getCategoryResponse.ResponseType == ResponseType.Success)
                        {
                            var category = getCategoryResponse.ResponseObject != null ? (Category)getCategoryResponse.ResponseObject : null;
                            SelectedCategory = new CategoryDisplay { CategoryId = category?.CategoryId, Name = category?.Name, TextColor = Color.Black };
                            IsVisibleCategoryLabel = true;
                        }
                    }
                    else
                    {
                        SelectedCategory = new CategoryDisplay
                        {
                            Name = AppResources.Category,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleCategoryLabel = false;
                    }

                    if (item.Tags != null)
                    {
                        var getTagsResponse = await DependencyService.Get<ITagsService>().GetTags(item.Tags);
                        if (getTagsResponse.ResponseType == ResponseType.Success)
                        {
                            var tags = (List<Tag>)getTagsResponse.ResponseObject;
                            SelectedTagsString = new TagDisplay { TextColor = Color.Black };
                            foreach (var tag in tags)
                            {
                                if (!string.IsNullOrWhiteSpace(SelectedTagsString.Name))
                                {
                                    SelectedTagsString.Name += ",";
                                }
                                SelectedTagsString.Name += tag?.Name;
                                SelectedTags.Add(new TagDisplay { TagId = tag?.TagId, Name = tag?.Name });
                            }
                            IsVisibleTagsLabel = true;
                        }
                    }
                    else
                    {
                        SelectedTagsString = new TagDisplay
                        {
                            Name = AppResources.Tags,
                            TextColor = Color.FromHex("9E9E9E")
                        };
                        IsVisibleTagsLabel = false;
                    }

                    // Same custom field rule as the other pick paths: a field without a stored row
                    // for this item becomes null.
                    if (CustomFields.Count > 0)
                    {
                        var getItemCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetItemCustomFields(item.ItemId);
                        if (getItemCustomFieldsResponse.ResponseType == ResponseType.Success)
                        {
                            var itemCustomFields = (List<ItemCustomField>)getItemCustomFieldsResponse.ResponseObject;
                            foreach (var customField in CustomFields)
                            {
                                if (itemCustomFields.Count > 0)
                                {
                                    customField.CFValue = itemCustomFields.Where(i => i.CustomFieldId == customField.CustomFieldId).Select(i => i.Value).FirstOrDefault();
                                }
                                else
                                {
                                    customField.CFValue = null;
                                }
                            }
                            OnPropertyChanged(nameof(CustomFields));
                        }
                    }
                    // Sent only for a found item. On the unknown path, AddNewItem decides which
                    // message to send.
                    MessagingCenter.Send(this, "ReinitializeEntries");
                }
                else
                {
                    QuantityReturnType = ReturnType.Done;
                    isItemFromDb = false;
                    // The sound and toast are posted to the main thread. AddNewItem below runs
                    // without waiting for them.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IPlaySound>().PlayErrorSound();
                        DependencyService.Get<IToastService>().ShowToast(AppResources.NoSuchItemInDatabase);
                    });

                    // Passes the converted code on, not the scanned one.
                    AddNewItem(barcode);
                }
                // These resets run for both found and unknown codes. An empty code skips the whole
                // method.
                IsBatchSearchActive = false;
                IsVisibleClearBatchSearch = false;
                IsVisibleOtherBatchSearch = true;
                // As in the other pick paths, clearing the text starts a search that empties the
                // results.
                SearchText = null;
                IsGtin14Barcode = false;
            }
        }

        /// <summary>
        /// Prepares entries for adding new item.
        /// </summary>
        /// <param name="barcode"></param>
        public void AddNewItem(string barcode)
        {
            // Either auto-save target is enough. The form then keeps the code and a default
            // quantity so that the unknown item can be saved at once.
            var autoSaveNewItems = PreferencesHelpers.GetAutoSaveNewItemsToItems() || PreferencesHelpers.GetAutoSaveNewItemsToList();
            QuantityReturnType = ReturnType.Done;
            isItemFromDb = false;
            // Example: with auto-save off, Barcode becomes null and Quantity becomes "". With
            // auto-save on and a predefined quantity of 1, Barcode keeps the code and Quantity
            // becomes "1".
            Barcode = autoSaveNewItems ? barcode : null;
            Name = null;
            Code = null;
            // Clears only the unit text. SelectedMeasurementUnit is not touched, so the unit
            // chosen before stays selected and is saved.
            MeasurementUnit = "";
            Quantity = autoSaveNewItems ? PreferencesHelpers.GetPredefinedQuantity().ToString() : "";
            Stock = null;
            Price = null;
            Note = "";
            PredefinedQuantity = null;
            SelectedCategory = new CategoryDisplay
            {
                Name = AppResources.Category,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleCategoryLabel = false;
            SelectedTagsString = new TagDisplay
            {
                Name = AppResources.Tags,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleTagsLabel = false;
            // Clears every custom field value, so values from an earlier pick are not saved with
            // the unknown item.
            foreach (var customField in CustomFields)
            {
                customField.CFValue = null;
            }

            // With auto-save on, the page sets its entries up again. Otherwise input goes back to
            // the hardware scanner or to the search box.
            if (autoSaveNewItems)
            {
                MessagingCenter.Send(this, "ReinitializeEntries");
            }
            else
            {
                // On Zebra devices using DataWedge, the hardware scanner is re-enabled instead of
                // focusing the search entry.
                if (App.IsZebraDevice && PreferencesHelpers.GetUseDataWedge())
                {
                    MessagingCenter.Send(this, "ReenableDataWedgeScanner");
                }
                else
                {
                    MessagingCenter.Send(this, "FocusSearchEntry");
                }
            }
        }

        /// <summary>
        /// Adds a new List Item to List.
        /// </summary>
        public async void SaveNewItem()
        {
            // The first save in add mode clears the flag. It then either opens the auto-save
            // options popup with the barcode, or calls itself once to run the else branch. The
            // flag is set back to true after a save that keeps the page open, or when saving
            // unknown items is disabled.
            if (shouldCheckAutoSaveOptions && !IsEdit)
            {
                // Cleared before the branch, so the recursive call below goes straight to the else
                // branch.
                shouldCheckAutoSaveOptions = false;
                if (PreferencesHelpers.GetAutoSaveNewItemsShowOptions())
                {
                    // The form's barcode is sent to the options popup, and this call returns
                    // without saving anything.
                    MessagingCenter.Send(this, "OpenItemAutoSaveOptionPopupItemAddSaveNew", barcode);
                }
                else
                {
                    // Recurses at most one level, because the flag is now false.
                    SaveNewItem();
                }
            }
            else
            {
                // At least one auto-save target is required.
                if (!PreferencesHelpers.GetAutoSaveNewItemsToItems() && !PreferencesHelpers.GetAutoSaveNewItemsToList())
                {
                    DependencyService.Get<IToastService>().ShowToast(AppResources.SavingNonexistentItemNotEnabled);
                    shouldCheckAutoSaveOptions = true;
                    return;
                }

                // Same parse rules as in ExecuteSaveNewItemCommand.
                var numberStyle = NumberStyles.AllowCurrencySymbol | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign | NumberStyles.AllowTrailingWhite;
                Item newItem = new Item();
                if (PreferencesHelpers.GetAutoSaveNewItemsToItems())
                {
                    // The new catalogue item is stored under the storage currently selected in
                    // preferences.
                    var currentStorage = PreferencesHelpers.GetCurrentStorage();
                    newItem.Barcode = barcode;
                    newItem.Name = name;
                    newItem.Code = code;
                    // Same unit rule as the list entry: only a unit with an id is stored, by its
                    // name.
                    newItem.MeasurementUnit = selectedMeasurementUnit?.MeasurementUnitId == null ? null : selectedMeasurementUnit.Name;
                    var itemStock = 0M;
                    decimal.TryParse(stock?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemStock);
                    newItem.Stock = itemStock;
                    var itemPrice = 0M;
                    decimal.TryParse(price?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPrice);
                    newItem.Price = itemPrice;
                    newItem.Note = note;
                    newItem.CategoryId = selectedCategory?.CategoryId;
                    newItem.Tags = selectedTagsString != null && selectedTagsString.Name != AppResources.Tags ? selectedTagsString.Name : null;
                    newItem.StorageId = currentStorage;
                    // newItem.ItemId is read after this call, both for the custom field rows and
                    // for the list entry below.
                    var insertResponse = await DependencyService.Get<IItemsService>().InsertItem(newItem);
                    if (insertResponse.ResponseType == ResponseType.Success)
                    {
                        // Custom field values are written to the catalogue item only after its
                        // insert succeeded, one insert call per value.
                        foreach (var customField in CustomFields)
                        {
                            if (customField != null)
                            {
                                if (customField.CFValue != null)
                                {
                                    var itemCustomField = new ItemCustomField();
                                    itemCustomField.CustomFieldId = customField.CustomFieldId;
                                    itemCustomField.ItemId = newItem.ItemId;
                                    itemCustomField.Value = customField.CFValue;
                                    await DependencyService.Get<ICustomFieldsService>().InsertItemCustomField(itemCustomField);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without catalogue saving the item is never inserted. Its ItemId keeps the
                    // Item default, and no item custom fields are stored.
                    newItem = new Item { Name = name, Barcode = barcode, Code = code };
                }

                // Stays true when list saving is off, so the close-or-reset step below still runs.
                var saveListItem = true;
                if (PreferencesHelpers.GetAutoSaveNewItemsToList())
                {
                    var listItemQuantity = 0M;
                    // Quantity and price are parsed here as well, because this block also runs
                    // without catalogue saving.
                    decimal.TryParse(quantity?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out listItemQuantity);
                    var itemPrice = 0M;
                    decimal.TryParse(price?.Replace(",", "."), numberStyle, CultureInfo.CreateSpecificCulture("en-US"), out itemPrice);
                    if (listItemQuantity > App.MaxQuantity)
                    {
                        if (!await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Warning, string.Format(AppResources.QuantityOverMax, App.MaxQuantity.ToString("N0")), AppResources.Yes, AppResources.No))
                        {
                            saveListItem = false;
                        }
                    }
                    if (saveListItem)
                    {
                        // The list entry copies the item's name and code and the form's unit,
                        // price, note, category and tags.
                        var newListItem = new ListItem();
                        newListItem.ListId = listId.Value;
                        newListItem.ItemId = newItem.ItemId;
                        newListItem.Quantity = listItemQuantity;
                        newListItem.ItemName = newItem.Name;
                        // An entry without a barcode uses the code in its place, e.g. code "A-17"
                        // with an empty barcode gives ItemBarcode "A-17".
                        newListItem.ItemBarcode = !string.IsNullOrEmpty(newItem.Barcode) ? newItem.Barcode : newItem.Code;
                        newListItem.ItemCode = newItem.Code;
                        newListItem.ItemMeasurementUnit = selectedMeasurementUnit?.MeasurementUnitId == null ? null : selectedMeasurementUnit.Name;
                        newListItem.ItemPrice = itemPrice;
                        newListItem.ItemNote = note;
                        newListItem.ItemCategoryId = selectedCategory?.CategoryId;
                        newListItem.ItemTags = selectedTagsString != null && selectedTagsString.Name != AppResources.Tags ? selectedTagsString.Name : null;
                        var insertListItemResponse = await DependencyService.Get<IListsService>().InsertListItem(newListItem);
                        if (insertListItemResponse.ResponseType == ResponseType.Success)
                        {
                            // No image is set on this card.
                            var newListItemDisplay = new ListItemDisplay
                            {
                                ListItemId = newListItem.ListItemId,
                                Name = !string.IsNullOrEmpty(newListItem.ItemName) ? newListItem.ItemName : !string.IsNullOrEmpty(newListItem.ItemBarcode) ? newListItem.ItemBarcode : newListItem.ItemCode,
                                Quantity = newListItem.Quantity,
                                BackgroundColor = Color.White,
                                IconBackgroundColor = Color.WhiteSmoke,
                                IsSelected = false,
                                NotSelected = true,
                                TouchDownEffect = Syncfusion.XForms.EffectsView.SfEffects.Ripple
                            };
                            // Each non-null value is stored for the new entry and added to the
                            // cache, so the card text can show it.
                            foreach (var customField in CustomFields)
                            {
                                if (customField != null)
                                {
                                    if (customField.CFValue != null)
                                    {
                                        var listItemCustomField = new ListItemCustomField();
                                        listItemCustomField.CustomFieldId = customField.CustomFieldId;
                                        listItemCustomField.ListItemId = newListItem.ListItemId;
                                        listItemCustomField.Value = customField.CFValue;
                                        var insertListItemCustomFieldResponse = await DependencyService.Get<ICustomFieldsService>().InsertListItemCustomField(listItemCustomField);
                                        if (insertListItemCustomFieldResponse.ResponseType == ResponseType.Success)
                                        {
                                            _listItemCustomFields.Add(listItemCustomField);
                                        }
                                    }
                                }
                            }

                            // Stock and predefined quantity show as 0 on a new item's card.
                            newListItemDisplay.ItemFields = await SetItemCardFields(newListItem, decimal.Zero, decimal.Zero);

                            // Newest first, added after its custom fields are stored.
                            listItems.Insert(0, newListItemDisplay);

                            // Sent as int?, matching the other FinishListItemAdd messages.
                            MessagingCenter.Send(this, "FinishListItemAdd", newListItemDisplay.ListItemId as int?);
                        }
                    }
                }

                // Also true when only catalogue saving is on, so the page closes or resets after
                // saving just the item.
                if (saveListItem)
                {
                    // Closes or stays open according to the same preference as the catalogue-pick
                    // path.
                    if (PreferencesHelpers.GetCloseListItemAddOnSave())
                    {
                        MessagingCenter.Send(this, "PopItemAddPage");
                    }
                    else
                    {
                        DependencyService.Get<IToastService>().ShowToast(AppResources.ListItemAdded);
                        // Set back so that the next unknown item goes through the option check
                        // again.
                        shouldCheckAutoSaveOptions = true;
                        ResetFields();
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the required fields are populated.
        /// </summary>
        /// <returns></returns>
        private bool ValidateRequiredFields()
        {
            // All three flags are set before any return, so every empty identifier is highlighted,
            // not just the first.
            IsNameEntryEmpty = string.IsNullOrEmpty(name);
            IsBarcodeEntryEmpty = string.IsNullOrEmpty(barcode);
            IsCodeEntryEmpty = string.IsNullOrEmpty(code);
            IsQuantityEntryEmpty = quantity == null;
            // Quantity is checked first; without it, the save fails even when every identifier is
            // filled.
            if (IsQuantityEntryEmpty)
            {
                return false;
            }
            // One identifier is enough. E.g. empty name and barcode, code "A-17" and quantity "2"
            // is valid.
            if (!IsNameEntryEmpty || !IsBarcodeEntryEmpty || !IsCodeEntryEmpty)
            {
                return true;
            }

            // Reached with a quantity but no name, barcode or code. Example: only quantity "1"
            // filled in.
            return false;
        }

        /// <summary>
        /// Clears fields and focuses Search Entry.
        /// </summary>
        private async void ResetFields()
        {
            // Clearing through the setters turns the empty flags for name, barcode and code true
            // whenever the field held text, so the required highlights show after a reset.
            // QuantityReturnType is not touched and stays Done.
            Name = null;
            Barcode = null;
            // Quantity goes back to the default from preferences, not to empty.
            Quantity = PreferencesHelpers.GetPredefinedQuantity().ToString();
            Code = null;
            Price = null;
            Note = null;
            Stock = null;
            PredefinedQuantity = null;
            // The next save goes to SaveNewItem unless an item is picked first.
            isItemFromDb = false;
            ItemId = 0;
            // The unit is fetched after the fields are cleared, and FocusSearchEntry is sent only
            // once that call returns.
            var measurementUnit = await DependencyService.Get<IMeasurementUnitsService>().GetDefaultMeasurementUnit();
            // A failed read keeps the current unit selection.
            if (measurementUnit.ResponseType == ResponseType.Success)
            {
                var responseObject = measurementUnit.ResponseObject != null ? (MeasurementUnit)measurementUnit.ResponseObject : null;
                SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = responseObject?.MeasurementUnitId, Name = responseObject?.Name, TextColor = Color.Black };
                IsVisibleMeasurementUnitLabel = true;
            }
            SelectedCategory = new CategoryDisplay
            {
                Name = AppResources.Category,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleCategoryLabel = false;
            SelectedTagsString = new TagDisplay
            {
                Name = AppResources.Tags,
                TextColor = Color.FromHex("9E9E9E")
            };
            IsVisibleTagsLabel = false;
            // Each CFValue is cleared in place. The collection keeps its entries and indices.
            foreach (var customField in CustomFields)
            {
                customField.CFValue = null;
            }
            MessagingCenter.Send(this, "FocusSearchEntry");
        }

        /// <summary>
        /// This must have run before any save builds card text. While ItemsCardFieldsOrders is
        /// empty, SetItemCardFields returns an empty string.
        /// </summary>
        public async Task LoadItemsCardFieldsCustomLayout()
        {
            ItemsCardFieldsOrders = new List<ItemsCardFieldOrder>();
            // The saved layout is a JSON array of entries, each with a field name and a shown
            // flag.
            var jsonString = PreferencesHelpers.GetItemsCardFieldsCustomLayout();
            var fieldsConfiguration = new List<ItemsCardField>();
            if (!string.IsNullOrEmpty(jsonString))
            {
                fieldsConfiguration = JsonConvert.DeserializeObject<List<ItemsCardField>>(jsonString);
            }
            // Fields missing from the saved layout get orders from 1001 upward, in the fixed
            // sequence below, so they sort after every configured field. A configured field's
            // order is its index in the saved list. Example: a saved layout of [Price shown,
            // Barcode hidden] gives Price 0, no entry for Barcode, Code 1002, Stock 1004 and so
            // on. The counter advances for configured fields as well. This ordering holds while
            // the saved layout has at most 1001 entries.
            var notInConfigCounter = 1001;
            //Barcode
            ItemsCardFieldsOrders.Add(SetItemCardField("Barcode", fieldsConfiguration, notInConfigCounter++));
            //Code
            ItemsCardFieldsOrders.Add(SetItemCardField("Code", fieldsConfiguration, notInConfigCounter++));
            //Price
            ItemsCardFieldsOrders.Add(SetItemCardField("Price", fieldsConfiguration, notInConfigCounter++));
            //Stock
            ItemsCardFieldsOrders.Add(SetItemCardField("Stock", fieldsConfiguration, notInConfigCounter++));
            //Note
            ItemsCardFieldsOrders.Add(SetItemCardField("Note", fieldsConfiguration, notInConfigCounter++));
            //Category
            ItemsCardFieldsOrders.Add(SetItemCardField("Category", fieldsConfiguration, notInConfigCounter++));
            //Tags
            ItemsCardFieldsOrders.Add(SetItemCardField("Tags", fieldsConfiguration, notInConfigCounter++));
            //PredefinedQuantity
            ItemsCardFieldsOrders.Add(SetItemCardField("PredefinedQuantity", fieldsConfiguration, notInConfigCounter++));
            //CustomFields
            var getCustomFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
            // If this read fails, no custom field appears on any card.
            if (getCustomFieldsResponse.ResponseType == ResponseType.Success)
            {
                var customFields = (List<CustomField>)getCustomFieldsResponse.ResponseObject;
                foreach (var customField in customFields)
                {
                    // Custom fields are keyed as "Custom_" followed by their id. SetItemCardFields
                    // parses the id back from the text after the last underscore.
                    ItemsCardFieldsOrders.Add(SetItemCardField($"Custom_{customField.CustomFieldId}", fieldsConfiguration, notInConfigCounter++));
                }
            }
        }

        /// <summary>
        /// Returns the order entry for one field: its index in the saved layout when listed and
        /// shown, the fallback counter when not listed, and null when listed but hidden. Example:
        /// layout [Stock shown, Note shown] gives Barcode 1001, Code 1002, Price 1003, Stock 0,
        /// Note 1 and Category 1006. Cards then show Stock, Note, Barcode, Code, Price, Category
        /// and so on.
        /// </summary>
        private ItemsCardFieldOrder SetItemCardField(string fieldName, List<ItemsCardField> fieldsConfiguration, int notInConfigCounter)
        {
            // The lookup is by exact, case-sensitive name. If the layout lists a name twice, the
            // first entry wins.
            var field = fieldsConfiguration.Where(f => f.FieldName == fieldName).FirstOrDefault();
            if (field != null)
            {
                // A configured field that is not shown yields null, which SetItemCardFields
                // filters out. Hidden entries still count toward the index of later entries.
                if (field.IsShown == true)
                {
                    return new ItemsCardFieldOrder { FieldName = fieldName, Order = fieldsConfiguration.IndexOf(field) };
                }
            }
            else
            {
                return new ItemsCardFieldOrder { FieldName = fieldName, Order = notInConfigCounter };
            }
            return null;
        }

        /// <summary>
        /// Builds the one-line text of a card from the shown fields, in layout order, joined by
        /// bullets. Stock and predefined quantity are passed in by the caller rather than read from
        /// listItem. Example with the default order, en-US: barcode 123, code A-17, price 2.5,
        /// stock 4 pcs, no note, category or tags, predefined quantity 1 gives "123 • A-17 • $2.50
        /// • 4 pcs • 1".
        /// </summary>
        private async Task<string> SetItemCardFields(ListItem listItem, decimal stock, decimal predefinedQuantity)
        {
            // Built by appending each value followed by a separator, then trimmed once at the end.
            var itemCardFields = "";
            // Nulls are the hidden fields. The rest sort by Order, and ties keep list order
            // because OrderBy is stable.
            foreach (var field in ItemsCardFieldsOrders.Where(e => e != null).OrderBy(e => e.Order))
            {
                if (field.FieldName == "Barcode")
                {
                    // An empty barcode or code adds nothing, and so adds no separator either.
                    itemCardFields += listItem.ItemBarcode;
                }
                else if (field.FieldName == "Code")
                {
                    itemCardFields += listItem.ItemCode;
                }
                else if (field.FieldName == "Price")
                {
                    // Uses the current culture's currency format with two decimals, e.g. 2.5 shows
                    // as 2.50 with the local symbol.
                    itemCardFields += listItem.ItemPrice.ToString("C2");
                }
                else if (field.FieldName == "Note")
                {
                    itemCardFields += listItem.ItemNote;
                }
                else if (field.FieldName == "Stock")
                {
                    // N0 shows whole numbers with group separators, e.g. 1234.4 shows as 1,234 in
                    // en-US, followed by a space and the unit name.
                    itemCardFields += stock.ToString("N0") + " " + listItem.ItemMeasurementUnit;
                }
                else if (field.FieldName == "Category")
                {
                    if (listItem.ItemCategoryId != null)
                    {
                        // Each card built with a shown category makes one category service call.
                        itemCardFields += await GetItemCategoryName(listItem.ItemCategoryId.Value);
                    }
                }
                else if (field.FieldName == "Tags")
                {
                    // Stored tags are joined by bare commas, so "a,b" shows as "a, b".
                    itemCardFields += !string.IsNullOrEmpty(listItem.ItemTags) ? string.Join(", ", listItem.ItemTags.Split(',')) : "";
                }
                else if (field.FieldName == "PredefinedQuantity")
                {
                    // Same N0 format as stock, but without a unit.
                    itemCardFields += predefinedQuantity.ToString("N0");
                }
                else if (field.FieldName.Contains("Custom_"))
                {
                    // "Custom_15" gives "15". The id is parsed with int.Parse for each entry
                    // compared below.
                    var customFieldId = field.FieldName.Split('_').LastOrDefault();
                    // Values come only from _listItemCustomFields. That holds the rows loaded in
                    // edit mode plus rows inserted while this page is open.
                    var customField = _listItemCustomFields != null ? _listItemCustomFields.Where(l => l.ListItemId == listItem.ListItemId && l.CustomFieldId == int.Parse(customFieldId)).FirstOrDefault() : null;
                    if (customField != null)
                    {
                        // The stored text is shown as it is.
                        itemCardFields += customField.Value;
                    }
                }
                // A separator is added only after non-empty text that does not already end in a
                // bullet. Empty fields therefore leave no doubled separators, and leading empty
                // fields add none. Example: Barcode "123", Code null, Note "x" gives "123 • ",
                // then no change, then "123 • x • ", trimmed to "123 • x".
                if (!string.IsNullOrEmpty(itemCardFields) && itemCardFields.TrimEnd().LastOrDefault() != '•')
                {
                    itemCardFields += " • ";
                }
            }
            // Removes the trailing separator. It also strips any bullets or spaces that end the
            // last value itself.
            itemCardFields = itemCardFields.TrimEnd('•', ' ');

            return itemCardFields;
        }

        /// <summary>
        /// Returns the category name, or an empty string when the read fails or finds nothing.
        /// </summary>
        private async Task<string> GetItemCategoryName(int categoryId)
        {
            var getCategoryResponse = await DependencyService.Get<ICategoriesService>().GetCategory(categoryId);
            if (getCategoryResponse.ResponseType == ResponseType.Success)
            {
                // An unknown category adds an empty string, which adds no separator.
                return getCategoryResponse.ResponseObject != null ? ((Category)getCategoryResponse.ResponseObject).Name : "";
            }
            return "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller in this class passes the property name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The ?. operator reads the handler once, so nothing is invoked when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
