/*
 * Keeps one list's rows in two forms: ListItemsList holds every row as loaded from the services,
 * and ListItems holds the searched, filtered and sorted cards the page binds to. LoadListItems
 * fetches the list, its rows, the card field order and the custom field values and recomputes the
 * totals; ApplyFilters then rebuilds ListItems from that data. Each edit is written through a
 * service and then ShowChange reloads and refilters, so the screen follows stored data rather than
 * patching rows in place. The view model and its page talk through MessagingCenter in both
 * directions, so CleanUp has to run when the page closes. Scans go from BarcodeScannedCommand to
 * AddScannedItem, and then either to AddItemToList or, for an unknown code, to the auto-save popup
 * and SaveNewItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.Views;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// One inventory list and its items: totals, search, sort and category/tag filters, selection
    /// and deletion, and the three ways of counting: single entry (the add page), batch entry
    /// (scanned or typed codes, and items found by name) and the camera. Counting adds the item's
    /// quantity, or sums it into the item's row when the settings say so. With a limited licence
    /// a list holds at most App.ItemsLimit items.
    /// </summary>
    public class ListDetailViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies the list this view model shows; fixed at construction and passed to every
        /// list service call.
        /// </summary>
        private readonly int _listId;
        /// <summary>
        /// Set by a long press. The next tap only clears it, so that tap neither toggles the row
        /// back nor opens the quantity editor.
        /// </summary>
        private bool _isLongPress;
        /// <summary>
        /// A scanned code that matched no item. It is kept while the auto-save popup is open so
        /// SaveNewItem can use it when the popup picks no item, and it is cleared on cancel, when
        /// the limit is reached and after saving.
        /// </summary>
        private string _unknownBarcode;
        private bool isSearch, isSelection, isSingleEntryAdd, isBatchEntryAdd, isCameraBatchAdd, isMockTabVisible = true;
        private bool isBatchEntryAddSearchVisible, isCameraBatchScannerVisible, isScanMode, isBatchScanning, isBatchAnalyzing, isScannerFlashOn;
        private bool isLoadingListItems, isFiltered, isCollectionEmpty;
        private string searchText, batchSearchText;
        private decimal itemsQuantity, itemsTotal;
        private int selectedCount;
        private Color mockTabBackgroundColor = Color.White;
        /// <summary>
        /// Matches for the batch search text; each search replaces the collection as a whole
        /// instead of editing it.
        /// </summary>
        private ObservableCollection<ItemDisplay> itemsFromDb = new ObservableCollection<ItemDisplay>();
        /// <summary>
        /// The card layout and each row's custom field values, both loaded by LoadListItems and
        /// read by Display to build the text on each card.
        /// </summary>
        private List<ItemsCardFieldOrder> itemsCardFieldsOrders = new List<ItemsCardFieldOrder>();
        private List<ListItemCustomField> listItemCustomFields = new List<ListItemCustomField>();

        private List list;
        public List List { get => list; set { list = value; OnPropertyChanged(); } }
        /// <summary>
        /// Holds the rows that ToggleSelection has selected; a row is added on its first toggle and
        /// removed on the next.
        /// </summary>
        public IList<object> SelectedListItems { get; } = new List<object>();
        /// <summary>
        /// Every row of the list as last loaded; ListItems is the searched, filtered and sorted
        /// view of it.
        /// </summary>
        public List<ListItemFull> ListItemsList { get; set; } = new List<ListItemFull>();
        public ObservableCollection<ListItemDisplay> ListItems { get; set; } = new ObservableCollection<ListItemDisplay>();
        public List<SortField> SortFields { get; set; }
        public List<SortField> SortOrders { get; set; }
        public List<FilterField> FilterFields { get; set; }
        public ScannerViewModel ScannerViewModel { get; } = new ScannerViewModel();
        public bool IsGtin14Barcode { get; set; }
        public ZXing.Result BarcodeScanningResult { get; set; }
        public double MinusPlusGridWidth => 96;

        public Command SingleEntrySelectedCommand { get; }
        public Command BatchEntrySelectedCommand { get; }
        public Command CameraBatchSelectedCommand { get; }
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }
        public Command EndSelectionCommand { get; }
        public Command QuantityPlusCommand { get; }
        public Command QuantityMinusCommand { get; }
        public Command SelectItemFromDbOnTapCommand { get; }
        public Command BarcodeScannedCommand { get; }

        public bool IsSearch { get => isSearch; set { isSearch = value; OnPropertyChanged(); } }
        /// <summary>
        /// Also raises NotSelection, because that computed property has no setter of its own to
        /// notify.
        /// </summary>
        public bool IsSelection { get => isSelection; set { isSelection = value; OnPropertyChanged(); OnPropertyChanged(nameof(NotSelection)); } }
        public bool NotSelection => !IsSelection;
        public int SelectedCount { get => selectedCount; set { selectedCount = value; OnPropertyChanged(); } }
        public bool IsSingleEntryAdd { get => isSingleEntryAdd; set { isSingleEntryAdd = value; OnPropertyChanged(); } }
        public bool IsBatchEntryAdd { get => isBatchEntryAdd; set { isBatchEntryAdd = value; OnPropertyChanged(); } }
        public bool IsCameraBatchAdd { get => isCameraBatchAdd; set { isCameraBatchAdd = value; OnPropertyChanged(); } }
        public bool IsMockTabVisible { get => isMockTabVisible; set { isMockTabVisible = value; OnPropertyChanged(); } }
        public Color MockTabBackgroundColor { get => mockTabBackgroundColor; set { mockTabBackgroundColor = value; OnPropertyChanged(); } }
        public bool IsBatchEntryAddSearchVisible { get => isBatchEntryAddSearchVisible; set { isBatchEntryAddSearchVisible = value; OnPropertyChanged(); } }
        public bool IsCameraBatchScannerVisible { get => isCameraBatchScannerVisible; set { isCameraBatchScannerVisible = value; OnPropertyChanged(); } }
        public bool IsScanMode { get => isScanMode; set { isScanMode = value; OnPropertyChanged(); } }
        public bool IsBatchScanning { get => isBatchScanning; set { isBatchScanning = value; OnPropertyChanged(); } }
        public bool IsBatchAnalyzing { get => isBatchAnalyzing; set { isBatchAnalyzing = value; OnPropertyChanged(); } }
        public bool IsScannerFlashOn { get => isScannerFlashOn; set { isScannerFlashOn = value; OnPropertyChanged(); } }
        public bool IsLoadingListItems { get => isLoadingListItems; set { isLoadingListItems = value; OnPropertyChanged(); } }
        public bool IsFiltered { get => isFiltered; set { isFiltered = value; OnPropertyChanged(); } }
        public bool IsCollectionEmpty { get => isCollectionEmpty; set { isCollectionEmpty = value; OnPropertyChanged(); } }
        public decimal ItemsQuantity { get => itemsQuantity; set { itemsQuantity = value; OnPropertyChanged(); } }
        public decimal ItemsTotal { get => itemsTotal; set { itemsTotal = value; OnPropertyChanged(); } }
        public ObservableCollection<ItemDisplay> ItemsFromDb { get => itemsFromDb; set { itemsFromDb = value; OnPropertyChanged(); } }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged();
                // Every change refilters the loaded rows in memory; no service is queried.
                ApplyFilters();
            }
        }

        /// <summary>
        /// The batch entry: a code ending in a new line is counted; other text looks items up
        /// by name, code or barcode.
        /// </summary>
        public string BatchSearchText
        {
            get => batchSearchText;
            set
            {
                batchSearchText = value;
                OnPropertyChanged();
                // Each change starts an asynchronous lookup, and SearchItemsFromDb drops a reply
                // that arrives after the text has changed again.
                SearchItemsFromDb(value);
            }
        }

        public ListDetailViewModel(int listId)
        {
            _listId = listId;
            SingleEntrySelectedCommand = new Command(() => ExecuteSingleEntrySelectedCommand());
            BatchEntrySelectedCommand = new Command(() => ExecuteBatchEntrySelectedCommand());
            CameraBatchSelectedCommand = new Command(() => ExecuteCameraBatchSelectedCommand());
            CollectionViewTapCommand = new Command<ListItemDisplay>(ExecuteCollectionViewTapCommand);
            // A long press selects the row and marks the tap that follows as one to skip.
            CollectionViewLongPressCommand = new Command<ListItemDisplay>(item =>
            {
                _isLongPress = true;
                ToggleSelection(item);
            });
            BadgeTapCommand = new Command<ListItemDisplay>(ToggleSelection);
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            // Plus and minus change the stored quantity by one and then reload the list.
            QuantityPlusCommand = new Command<ListItemDisplay>(async item => await ChangeQuantity(item, 1));
            QuantityMinusCommand = new Command<ListItemDisplay>(async item => await ChangeQuantity(item, -1));
            SelectItemFromDbOnTapCommand = new Command<ItemDisplay>(ExecuteSelectItemFromDbOnTapCommand);
            // A null scan result gives a null code, which AddScannedItem ignores.
            BarcodeScannedCommand = new Command<ZXing.Result>(result => AddScannedItem(result?.Text));
            // Must run before any ApplyFilters call, because ApplyFilters indexes FilterFields and
            // looks up the active sort entries.
            SetInitialFilters();
            // The auto-save popup answers with an existing item to count, or with none, and then
            // the remembered unknown code is saved as a new item.
            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedListDetail", async sender =>
            {
                await PopupNavigation.Instance.PopAllAsync();
                if (sender.PickedItem != null)
                    ExecuteSelectItemFromDbOnTapCommand(sender.PickedItem);
                else
                    SaveNewItem(_unknownBarcode);
                // The page takes scans again as after Cancel.
                MessagingCenter.Send(sender, "ReenableScanner");
            });
            // Cancel leaves closing the popup to this screen; the unknown code is dropped.
            MessagingCenter.Subscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableScanner", async sender =>
            {
                _unknownBarcode = null;
                // Pops only while the popup is still on the stack, because the save handler above
                // has already closed all popups before it sends this message.
                if (PopupNavigation.Instance.PopupStack.Contains(sender))
                    await PopupNavigation.Instance.PopAllAsync();
            });
            // Once the quantity popup is done, reloading updates the totals and the edited row.
            MessagingCenter.Subscribe<ItemQuantityChangePopupPage>(this, "ItemQuantityChangeFinished", async sender =>
            {
                await PopupNavigation.Instance.PopAsync();
                RefreshItems();
            });
        }

        /// <summary>A closed page's view model stops answering the popups of the next one.</summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "SaveItemAccordingToSelectedListDetail");
            MessagingCenter.Unsubscribe<ItemAutoSaveOptionPopupPage>(this, "ReenableScanner");
            MessagingCenter.Unsubscribe<ItemQuantityChangePopupPage>(this, "ItemQuantityChangeFinished");
        }

        /// <summary>
        /// Sort by default (newest first), name or quantity; filter by categories
        /// (FilterFields[0]) and tags (FilterFields[1]). Made once.
        /// </summary>
        public void SetInitialFilters()
        {
            // Returns when the lists already exist, so a second call keeps the sort and filters
            // the user has chosen.
            if (SortFields != null)
                return;
            // Each Name must match a property of ListItemFull, because ApplyFilters looks the name
            // up by reflection to sort on it.
            SortFields = new List<SortField>
            {
                new SortField { Name = "ListItemId", DisplayName = AppResources.Default, IsActive = true, IsDefault = true },
                new SortField { Name = "Name", DisplayName = AppResources.Name },
                new SortField { Name = "Quantity", DisplayName = AppResources.Quantity }
            };
            // ApplyFilters compares the active entry's Name with AppResources.Ascending; any other
            // value sorts descending.
            SortOrders = new List<SortField>
            {
                new SortField { Name = AppResources.Descending, DisplayName = AppResources.Descending, IsActive = true, IsDefault = true },
                new SortField { Name = AppResources.Ascending, DisplayName = AppResources.Ascending }
            };
            // Order matters: ApplyFilters treats index 0 as categories and index 1 as tags.
            FilterFields = new List<FilterField>
            {
                new FilterField { Name = AppResources.Categories, Value = new List<string>() },
                new FilterField { Name = AppResources.Tags, Value = new List<string>() }
            };
        }

        /// <summary>
        /// Loads data only: ListItems does not change until ApplyFilters runs afterwards, as
        /// RefreshItems and ShowChange do.
        /// </summary>
        public async Task LoadListItems()
        {
            IsLoadingListItems = true;
            var list = await DependencyService.Get<IListsService>().GetList(_listId);
            // Keeps the earlier List when the service returns no List object.
            List = list.ResponseObject as List ?? List;
            var response = await DependencyService.Get<IListsService>().GetListItemsFull(_listId);
            // On failure ListItemsList keeps its earlier rows, and the totals below are computed
            // from those.
            if (response.ResponseType == ResponseType.Success)
                ListItemsList = (List<ListItemFull>)response.ResponseObject;
            itemsCardFieldsOrders = await ItemsViewModel.CardFieldsOrders();
            var customFields = await DependencyService.Get<ICustomFieldsService>().GetAllListItemCustomFields(_listId);
            if (customFields.ResponseType == ResponseType.Success)
                listItemCustomFields = (List<ListItemCustomField>)customFields.ResponseObject;
            // Totals cover every row, not only the shown ones. For example, rows of 2 at 1.50 and
            // 3 at 4.00 give a quantity of 5 and a total of 15.00.
            ItemsQuantity = ListItemsList.Sum(l => l.Quantity);
            ItemsTotal = ListItemsList.Sum(l => l.Price * l.Quantity);
            IsCollectionEmpty = ListItemsList.Count == 0;
            IsLoadingListItems = false;
        }

        /// <summary>
        /// Being async void, it cannot be awaited; the popup handler calls it and does not wait for
        /// the result.
        /// </summary>
        public async void RefreshItems()
        {
            await LoadListItems();
            ApplyFilters();
        }

        /// <summary>
        /// Shows the list's items that match the search and the category and tag filters, in
        /// the chosen order.
        /// </summary>
        public void ApplyFilters()
        {
            IEnumerable<ListItemFull> shown = ListItemsList;
            if (!string.IsNullOrEmpty(SearchText))
            {
                var text = SearchText.ToLower();
                // Case-insensitive substring match on name, barcode or code; a null field never
                // matches. For example, the search "ab" shows a row whose code is "XAB1".
                shown = shown.Where(l => new[] { l.Name, l.Barcode, l.Code }.Any(v => v?.ToLower().Contains(text) == true));
            }
            // Keeps rows whose category is one of those chosen; when none is chosen, categories do
            // not filter at all.
            if (FilterFields[0].Value.Count > 0)
                shown = shown.Where(l => FilterFields[0].Value.Contains(l.Category));
            if (FilterFields[1].Value.Count > 0)
                shown = shown.Where(l => l.Tags != null && l.Tags.Split(',').Any(FilterFields[1].Value.Contains));
            // Sorts by the property named by the active sort entry; the default entry is
            // ListItemId and the default order is descending.
            var sortField = typeof(ListItemFull).GetProperty(SortFields.First(s => s.IsActive).Name);
            shown = SortOrders.First(s => s.IsActive).Name == AppResources.Ascending
                ? shown.OrderBy(l => sortField.GetValue(l))
                : shown.OrderByDescending(l => sortField.GetValue(l));
            // Builds new card objects, so a selection shown on the old cards is not carried over.
            ListItems = new ObservableCollection<ListItemDisplay>(shown.Select(Display));
            // ListItems is an auto-property that does not notify, so the change is raised here by
            // hand.
            OnPropertyChanged(nameof(ListItems));
            // IsFiltered marks any change from the defaults: a chosen category or tag, or a sort
            // field or order that is not the default. Search text does not count.
            IsFiltered = FilterFields.Any(f => f.Value.Count > 0) || !SortFields.First(s => s.IsActive).IsDefault || !SortOrders.First(s => s.IsActive).IsDefault;
        }

        public void FilterItems() => ApplyFilters();

        /// <summary>
        /// Maps one loaded row to a card in its unselected look. Id carries the list id and
        /// ListItemId identifies the row. A card field named "Custom_" plus a custom field id takes
        /// that field's value for this row, and gives null when there is none.
        /// </summary>
        private ListItemDisplay Display(ListItemFull listItem)
        {
            return new ListItemDisplay
            {
                Id = _listId,
                ListItemId = listItem.ListItemId,
                Name = listItem.Name,
                Quantity = listItem.Quantity,
                Image = string.IsNullOrEmpty(listItem.ImagePath) ? null : ImageSource.FromFile(listItem.ImagePath),
                ItemFields = ItemsViewModel.CardText(itemsCardFieldsOrders, listItem, field => listItemCustomFields.FirstOrDefault(cf => cf.ListItemId == listItem.ListItemId && "Custom_" + cf.CustomFieldId == field)?.Value),
                NotSelected = true,
                BackgroundColor = Color.White,
                IconBackgroundColor = Color.WhiteSmoke,
                TouchDownEffect = SfEffects.Ripple
            };
        }

        public void ExecuteSingleEntrySelectedCommand() => SelectTab(ListDetailTab.Single);

        public void ExecuteBatchEntrySelectedCommand() => SelectTab(ListDetailTab.Batch);

        public void ExecuteCameraBatchSelectedCommand() => SelectTab(ListDetailTab.Camera);

        /// <summary>
        /// Exactly one add mode is on at a time. The batch entry box and the camera scanner are
        /// shown only while no search is open, and scanning and analysing start with the camera
        /// tab; the page is then told which mode to set up.
        /// </summary>
        private void SelectTab(ListDetailTab tab)
        {
            IsSingleEntryAdd = tab == ListDetailTab.Single;
            IsBatchEntryAdd = tab == ListDetailTab.Batch;
            IsCameraBatchAdd = tab == ListDetailTab.Camera;
            IsBatchEntryAddSearchVisible = IsBatchEntryAdd && !IsSearch;
            IsCameraBatchScannerVisible = IsCameraBatchAdd && !IsSearch;
            IsBatchScanning = IsCameraBatchAdd;
            IsBatchAnalyzing = IsCameraBatchAdd;
            if (IsSingleEntryAdd)
                MessagingCenter.Send(this, "SingleEntryInitialSettings");
            else if (IsBatchEntryAdd)
                MessagingCenter.Send(this, "BatchEntryInitialSettings", true);
            else
                MessagingCenter.Send(this, "CameraBatchInitialSettings");
        }

        private async void SearchItemsFromDb(string text)
        {
            // Blank text, or text ending in a new line, clears the matches and runs no search.
            if (string.IsNullOrWhiteSpace(text) || text.EndsWith(Environment.NewLine) || text.EndsWith("\n"))
            {
                ItemsFromDb = new ObservableCollection<ItemDisplay>();
                return;
            }
            // Space-separated words go to the service as separate terms; for example, "red cup"
            // becomes "red" and "cup".
            var response = await DependencyService.Get<IItemsService>().GetItems(text.Split(' '));
            // Drops the reply when BatchSearchText has changed in the meantime, so a slower, older
            // search cannot overwrite the results of a newer one.
            if (response.ResponseType == ResponseType.Success && BatchSearchText == text)
            {
                // Keeps at most the number of results the settings allow, then tells the page to
                // highlight the first.
                ItemsFromDb = new ObservableCollection<ItemDisplay>(((List<Item>)response.ResponseObject).Take(PreferencesHelpers.GetNumberOfResultsOnSearch())
                    .Select(i => new ItemDisplay { ItemId = i.ItemId, Name = i.Name, Barcode = i.Barcode, Code = i.Code, Stock = i.Stock, Price = i.Price, PredefinedQuantity = i.PredefinedQuantity }));
                MessagingCenter.Send(this, "SelectFirstItemFromDb");
            }
        }

        public async void ExecuteSelectItemFromDbOnTapCommand(ItemDisplay itemDisplay)
        {
            if (itemDisplay == null)
                return;
            var response = await DependencyService.Get<IItemsService>().GetItem(itemDisplay.ItemId);
            // When the item is not found, no row is added, but the search is still cleared and the
            // page refocused.
            if (response.ResponseObject is Item item)
                await AddItemToList(item, QuantityHelpers.GetListItemQuatity(false, item.PredefinedQuantity));
            // Setting the property runs SearchItemsFromDb with null, which also empties
            // ItemsFromDb.
            BatchSearchText = null;
            MessagingCenter.Send(this, "FinishItemAddToList");
            MessagingCenter.Send(this, "ReFocusBatchSearchEntry");
        }

        /// <summary>
        /// Counts the item with the scanned code: the code is trimmed as the settings say, a
        /// GTIN-14 becomes its EAN-13 when that is on. An unknown code asks what to do with it.
        /// </summary>
        public async void AddScannedItem(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            barcode = barcode.Trim();
            IsGtin14Barcode = false;
            // Converts only a 14-character code made of digits, and only when the setting is on;
            // IsGtin14Barcode then tells the quantity helper that the code was converted.
            if (barcode.Length == 14 && barcode.All(char.IsDigit) && PreferencesHelpers.GetHandleGtin14Barcodes())
            {
                barcode = DependencyService.Get<IBarcodeService>().CalculateBarcodeFromGtin14(barcode);
                IsGtin14Barcode = true;
            }
            Item item = null;
            var response = await DependencyService.Get<IItemsService>().GetItemByScanner(barcode);
            // A failed lookup is treated the same as an unknown code.
            if (response.ResponseType == ResponseType.Success)
                item = response.ResponseObject as Item;
            // The batch entry is cleared before counting, whether the code was known or not.
            BatchSearchText = null;
            if (item != null)
                await AddItemToList(item, QuantityHelpers.GetListItemQuatity(IsGtin14Barcode, item.PredefinedQuantity));
            else
            {
                // The sound service is optional; without one, the error makes no sound.
                DependencyService.Get<IPlaySound>()?.PlayErrorSound();
                // Remembered so the popup's answer can still save it later.
                _unknownBarcode = barcode;
                // Either the user is asked what to do with the code, or it is saved straight away
                // as the auto-save settings say.
                if (PreferencesHelpers.GetAutoSaveNewItemsShowOptions())
                    MessagingCenter.Send(this, "OpenItemAutoSaveOptionPopup", barcode);
                else
                    SaveNewItem(barcode);
            }
            MessagingCenter.Send(this, "ReFocusBatchSearchEntry");
        }

        /// <summary>
        /// An unknown code as a new item named by its code: into the catalogue and/or onto the
        /// list, as the auto-save settings say.
        /// </summary>
        public async void SaveNewItem(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
                return;
            // The limit is checked only when the code would go onto the list; saving it to the
            // catalogue alone is not limited here.
            if (App.IsLimited && ListItemsList.Count >= App.ItemsLimit && PreferencesHelpers.GetAutoSaveNewItemsToList())
            {
                // Forgets the code, because nothing further will be done with it.
                _unknownBarcode = null;
                MessagingCenter.Send(this, "ListItemsLimitReached");
                return;
            }
            // The code serves as both the name and the barcode, and the item belongs to the
            // current storage.
            var item = new Item { Name = barcode, Barcode = barcode, StorageId = PreferencesHelpers.GetCurrentStorage() };
            // When saving to items is off, the item is never inserted and keeps the default ItemId
            // of 0, so AddItemToList neither sums into an existing row nor copies custom fields.
            if (PreferencesHelpers.GetAutoSaveNewItemsToItems())
            {
                var unit = await DependencyService.Get<IMeasurementUnitsService>().GetDefaultMeasurementUnit();
                // Takes the default unit's name when there is one, and otherwise leaves it null.
                item.MeasurementUnit = (unit.ResponseObject as MeasurementUnit)?.Name;
                await DependencyService.Get<IItemsService>().InsertItem(item);
            }
            if (PreferencesHelpers.GetAutoSaveNewItemsToList())
                await AddItemToList(item, PreferencesHelpers.GetPredefinedQuantity());
            _unknownBarcode = null;
            // Sent even when neither setting saved anything.
            MessagingCenter.Send(this, "FinishFillWithAllItems");
        }

        /// <summary>
        /// Adds the item to the list, or adds the quantity to its row when the list has it and
        /// existing quantities are summed.
        /// </summary>
        private async Task<bool> AddItemToList(Item item, decimal quantity)
        {
            var lists = DependencyService.Get<IListsService>();
            // Summing needs a catalogue item; an ItemId of 0 always gets a new row.
            if (item.ItemId != 0 && PreferencesHelpers.GetSumExistingListItemQuantity())
            {
                var existing = await lists.GetListItemByItemId(_listId, item.ItemId);
                if (existing.ResponseObject is ListItem listItem)
                {
                    // For example, a row at 3 that is counted again with 2 becomes 5; the limit is
                    // not checked, because no row is added.
                    listItem.Quantity += quantity;
                    await lists.UpdateListItem(listItem);
                    await ShowChange();
                    return true;
                }
            }
            // With a limited licence, a full list refuses a new row and the page is told.
            if (App.IsLimited && ListItemsList.Count >= App.ItemsLimit)
            {
                MessagingCenter.Send(this, "ListItemsLimitReached");
                return false;
            }
            // The new row keeps its own copy of the item's name, codes, unit, price, note,
            // category, tags and image path.
            var newListItem = new ListItem
            {
                ListId = _listId,
                ItemId = item.ItemId,
                Quantity = quantity,
                ItemName = item.Name,
                ItemBarcode = item.Barcode,
                ItemCode = item.Code,
                ItemMeasurementUnit = item.MeasurementUnit,
                ItemPrice = item.Price,
                ItemNote = item.Note,
                ItemCategoryId = item.CategoryId,
                ItemTags = item.Tags,
                ItemImagePath = item.ImagePath
            };
            var response = await lists.InsertListItem(newListItem);
            // Returns false on a failed insert, which stops a running FillWithAllItems.
            if (response.ResponseType != ResponseType.Success)
                return false;
            // Only catalogue items have custom field values to copy onto the new row.
            if (item.ItemId != 0)
                await DependencyService.Get<ICustomFieldsService>().FillListItemCustomFieldsFromItemCustomFields(newListItem.ListItemId, item.ItemId);
            await ShowChange();
            // The toast is posted to the main thread, because UI work must run there.
            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IToastService>()?.ShowToast(AppResources.ListItemAdded));
            // Returns true for a row that was added or summed; FillWithAllItems stops at the first
            // false.
            return true;
        }

        /// <summary>
        /// Reloads from the services and rebuilds the shown cards; the edits in this class end
        /// here, so the totals and cards match what is stored.
        /// </summary>
        private async Task ShowChange()
        {
            await LoadListItems();
            ApplyFilters();
        }

        private async Task ChangeQuantity(ListItemDisplay item, decimal change)
        {
            // Uses the shown quantity to refuse a step below zero; for example, minus does nothing
            // on a row at 0.
            if (item.Quantity + change < 0)
                return;
            var lists = DependencyService.Get<IListsService>();
            // The stored row is fetched and changed, not the display card; when the service
            // returns no row, nothing happens.
            var response = await lists.GetListItem(_listId, item.ListItemId);
            if (response.ResponseObject is ListItem listItem)
            {
                listItem.Quantity += change;
                await lists.UpdateListItem(listItem);
                await ShowChange();
            }
        }

        private void ExecuteCollectionViewTapCommand(ListItemDisplay item)
        {
            // The tap that follows a long press is dropped once.
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }
            // In selection mode a tap toggles the row; otherwise it opens the quantity editor.
            if (IsSelection)
                ToggleSelection(item);
            else
                MessagingCenter.Send(this, "GoToItemQuantityEdit", item);
        }

        public void ToggleSelection(ListItemDisplay item)
        {
            item.IsSelected = !item.IsSelected;
            item.NotSelected = !item.IsSelected;
            // Remove returns false for a row that is not tracked, which is then added, so one call
            // decides both cases.
            if (!SelectedListItems.Remove(item))
                SelectedListItems.Add(item);
            item.BackgroundColor = item.IsSelected ? Color.Transparent : Color.White;
            item.IconBackgroundColor = item.IsSelected ? Color.FromHex("#E1F5FE") : Color.WhiteSmoke;
            // The page is told of each change. SelectedCount and IsSelection are not updated here;
            // ToggleListItemsSelectAll recounts them.
            MessagingCenter.Send(this, item.IsSelected ? "ListDetailSelectItem" : "ListDetailDeselectItem", item);
        }

        /// <summary>
        /// Selection mode lasts while any item is selected.
        /// </summary>
        public void ToggleListItemsSelectAll()
        {
            // Recounts from the shown cards only.
            SelectedCount = ListItems.Count(l => l.IsSelected);
            IsSelection = SelectedCount > 0;
        }

        public void ExecuteEndSelectionCommand()
        {
            // ToList copies the matches first, so clearing IsSelected cannot disturb the query
            // while it loops.
            foreach (var item in ListItems.Where(l => l.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
            }
            SelectedCount = 0;
            IsSelection = false;
            MessagingCenter.Send(this, "ListDetailDeselectAllItems");
        }

        public void SelectAllFilteredListItems()
        {
            // Toggles only unselected cards, so every shown card ends up selected.
            foreach (var item in ListItems.Where(l => !l.IsSelected).ToList())
                ToggleSelection(item);
        }

        public void DeselectAllFilteredListItems() => ExecuteEndSelectionCommand();

        public async void DeleteSelectedItems()
        {
            // Deletes one row per service call, in turn, and only shown cards that are selected.
            foreach (var item in ListItems.Where(l => l.IsSelected).ToList())
                await DependencyService.Get<IListsService>().DeleteListItem(_listId, item.ListItemId);
            SelectedCount = 0;
            IsSelection = false;
            // The reload builds new, unselected cards.
            await ShowChange();
        }

        public void RemoveListItemFull(int listItemId)
        {
            // Removes the row from memory only, then refilters; no service is called here.
            ListItemsList.RemoveAll(l => l.ListItemId == listItemId);
            ApplyFilters();
        }

        /// <summary>
        /// Asks whether to put every item of the storage on the list, and whether their
        /// quantity is their stock.
        /// </summary>
        public async Task ConfirmFillListWithAllItems()
        {
            var dialog = DependencyService.Get<IDialogService>();
            // Answering No to the first question does nothing; the answer to the second chooses
            // stock or zero as the quantity.
            if (await dialog.DisplayAlert(AppResources.ItemsToList, AppResources.ItemsToListDescription, AppResources.Yes, AppResources.No))
                FillWithAllItems(await dialog.DisplayAlert(AppResources.SetQuantity, AppResources.SetQuantityFromStock, AppResources.Yes, AppResources.No));
        }

        /// <summary>
        /// Puts each item of the current storage that the list lacks on it, with its stock as
        /// quantity or none.
        /// </summary>
        public async void FillWithAllItems(bool quantityFromStock)
        {
            var response = await DependencyService.Get<IItemsService>().GetAllItems();
            if (response.ResponseType == ResponseType.Success)
            {
                foreach (var item in (List<Item>)response.ResponseObject)
                {
                    var existing = await DependencyService.Get<IListsService>().GetListItemByItemId(_listId, item.ItemId);
                    // Skips items already on the list and stops at the first item that cannot be
                    // added, for example once a limited list reaches App.ItemsLimit.
                    if (existing.ResponseObject == null && !await AddItemToList(item, quantityFromStock ? item.Stock : 0))
                        break;
                }
            }
            // Sent whether the fetch succeeded, failed or stopped early.
            MessagingCenter.Send(this, "FinishFillWithAllItems");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name from the setter that calls it.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
