/*
 * Holds the storage's item catalogue in memory. ExecuteLoadItemsCommand reads every full item and
 * custom field value into ItemsList and ItemCustomFields. ShowItems then searches, filters and
 * sorts that copy into Items, and each card's text is built by CardText from
 * ItemsCardFieldsOrders. ToggleSelection keeps each card's selected flags, colours and
 * SelectedCount in step. Deletions and refreshes reload the whole list. Navigation, picker results
 * and errors go to the page as MessagingCenter messages. ExportItems writes the same in-memory
 * list to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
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
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The item catalogue of the current storage: search (over the keyboard search fields), sort
    /// and category/tag filters, selection and deletion. Opened from list detail, list item add
    /// or item check it is a picker: a tap sends the item back to the page that opened it.
    /// </summary>
    public class ItemsViewModel : INotifyPropertyChanged
    {
        private readonly bool _isFromListDetail;
        private readonly bool _isFromListDetailItemAdd;
        private readonly bool _isFromItemsCheck;
        /// <summary>
        /// Set by a long press so that the tap arriving with it is ignored once, which also clears
        /// the flag.
        /// </summary>
        private bool _isLongPress;
        private bool isSelection;
        private bool isSearch;
        private bool isLoadingItems;
        private bool isRefreshingItems;
        private int selectedCount;
        private string searchText;

        /// <summary>
        /// While true, the add command and item taps send no navigation message. This class only
        /// ever sets it to true.
        /// </summary>
        public bool IsNavigating;
        public bool IsBusy;
        public bool IsToastShowing;
        public bool IsCameraSearch;
        public bool LoadedAllItems;

        public List<ItemFull> ItemsList { get; set; } = new List<ItemFull>();
        public List<ItemCustomField> ItemCustomFields { get; set; } = new List<ItemCustomField>();
        public ObservableCollection<ItemDisplay> Items { get; set; } = new ObservableCollection<ItemDisplay>();
        /// <summary>
        /// Empty until LoadItemsCardFieldsCustomLayout runs, and while it is empty CardText gives
        /// every card empty field text.
        /// </summary>
        public List<ItemsCardFieldOrder> ItemsCardFieldsOrders { get; set; } = new List<ItemsCardFieldOrder>();
        /// <summary>
        /// Read once at construction. The comma-separated entries are either ItemFull property
        /// names or "Custom_" keys, and a name matching neither finds nothing.
        /// </summary>
        public List<string> KeyboardSearchByFields { get; set; } = PreferencesHelpers.GetKeyboardSearchByFields().Split(',').ToList();
        public List<SortField> SortFields { get; set; }
        public List<SortField> SortOrders { get; set; }
        public List<FilterField> FilterFields { get; set; }

        public Command AddItemCommand { get; }
        public Command EndSelectionCommand { get; }
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }

        public bool IsPicker => _isFromListDetail || _isFromListDetailItemAdd || _isFromItemsCheck;
        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);

        public bool IsSelection { get => isSelection; set { isSelection = value; OnPropertyChanged(); OnPropertyChanged(nameof(NotSelection)); } }
        public bool NotSelection => !IsSelection;
        public bool IsSearch { get => isSearch; set { isSearch = value; OnPropertyChanged(); } }
        public bool IsLoadingItems { get => isLoadingItems; set { isLoadingItems = value; OnPropertyChanged(); } }
        public int SelectedCount { get => selectedCount; set { selectedCount = value; OnPropertyChanged(); } }

        /// <summary>
        /// Setting it reloads the items from the database, then it turns false again.
        /// </summary>
        public bool IsRefreshingItems
        {
            get => isRefreshingItems;
            set
            {
                isRefreshingItems = value;
                OnPropertyChanged();
                // The load is started without being awaited. ExecuteLoadItemsCommand sets the
                // backing field back to false so that this setter does not start another load.
                if (value)
                    _ = ExecuteLoadItemsCommand();
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                // Assigning the same text again does not re-filter.
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                    ShowItems();
                }
            }
        }

        public ItemsViewModel(bool isFromListDetail, bool isFromListDetailItemAdd, bool isFromItemsCheck)
        {
            _isFromListDetail = isFromListDetail;
            _isFromListDetailItemAdd = isFromListDetailItemAdd;
            _isFromItemsCheck = isFromItemsCheck;
            AddItemCommand = new Command(() => ExecuteAddItemCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewTapCommand = new Command<ItemDisplay>(item => ExecuteCollectionViewTapCommand(item));
            CollectionViewLongPressCommand = new Command<ItemDisplay>(item => ExecuteCollectionViewLongPressCommand(item));
            BadgeTapCommand = new Command<ItemDisplay>(item => ExecuteBadgeTapCommand(item));
            SetInitialFilters();
            // ShowItems reads the active SortFields, SortOrders and FilterFields on each call, so
            // this message applies whatever has been changed in those lists.
            MessagingCenter.Subscribe<ItemsFiltersPage>(this, "ApplyFiltersItems", sender => ShowItems());
        }

        /// <summary>
        /// Sort by default (newest first), name, barcode, code, price or stock; filter by
        /// categories (FilterFields[0]) and tags (FilterFields[1]). Made once.
        /// </summary>
        public void SetInitialFilters()
        {
            // Runs only once, so calling it again keeps the user's current sort and filter
            // choices.
            if (SortFields != null)
                return;
            // Names must stay ItemFull property names because ShowItems sorts by reflection. A
            // name without a matching property leaves sortField null, and sorting then throws.
            SortFields = new List<SortField>
            {
                new SortField { Name = "ItemId", DisplayName = AppResources.Default, IsActive = true, IsDefault = true },
                new SortField { Name = "Name", DisplayName = AppResources.Name },
                new SortField { Name = "Barcode", DisplayName = AppResources.Barcode },
                new SortField { Name = "Code", DisplayName = AppResources.Code },
                new SortField { Name = "Price", DisplayName = AppResources.Price },
                new SortField { Name = "Stock", DisplayName = AppResources.Stock }
            };
            // ShowItems compares Name with AppResources.Ascending, so any value other than
            // Ascending sorts descending.
            SortOrders = new List<SortField>
            {
                new SortField { Name = AppResources.Descending, DisplayName = AppResources.Descending, IsActive = true, IsDefault = true },
                new SortField { Name = AppResources.Ascending, DisplayName = AppResources.Ascending }
            };
            // ShowItems reads these by position: index 0 holds the chosen category names and index
            // 1 the chosen tags.
            FilterFields = new List<FilterField>
            {
                new FilterField { Name = AppResources.Categories, Value = new List<string>() },
                new FilterField { Name = AppResources.Tags, Value = new List<string>() }
            };
        }

        public async Task ExecuteLoadItemsCommand()
        {
            IsLoadingItems = true;
            var response = await DependencyService.Get<IItemsService>().GetFullItems();
            if (response.ResponseType == ResponseType.Success)
                ItemsList = (List<ItemFull>)response.ResponseObject;
            var customFields = await DependencyService.Get<ICustomFieldsService>().GetAllItemCustomFields();
            if (customFields.ResponseType == ResponseType.Success)
                ItemCustomFields = (List<ItemCustomField>)customFields.ResponseObject;
            LoadedAllItems = true;
            SelectedCount = 0;
            IsSelection = false;
            ShowItems();
            IsLoadingItems = false;
            // The backing field is written directly because the setter, given false, would do
            // nothing but raise; the change is then announced by hand.
            isRefreshingItems = false;
            OnPropertyChanged(nameof(IsRefreshingItems));
        }

        /// <summary>
        /// Shows the items that match the search in any keyboard search field (custom fields
        /// included), the category and tag filters, in the chosen order.
        /// </summary>
        private void ShowItems()
        {
            // The query is built lazily and runs only once Items is created from it.
            IEnumerable<ItemFull> shown = ItemsList;
            if (!string.IsNullOrEmpty(SearchText))
            {
                var text = SearchText.ToLower();
                // Matching ignores case, because both sides are lowered. With Name among the
                // search fields, "pen" matches "Blue Pen".
                shown = shown.Where(item => KeyboardSearchByFields.Any(field => FieldValue(item, field)?.ToLower().Contains(text) == true));
            }
            if (FilterFields[0].Value?.Count > 0)
                shown = shown.Where(item => FilterFields[0].Value.Contains(item.Category));
            // Tags are stored comma-separated and are compared as split, without trimming. Tags
            // "red,large" pass a filter of "large", but "red, large" yields " large" and does not.
            if (FilterFields[1].Value?.Count > 0)
                shown = shown.Where(item => item.Tags != null && item.Tags.Split(',').Any(FilterFields[1].Value.Contains));
            // Uses the first active sort field; if none is active, First throws.
            var sortField = typeof(ItemFull).GetProperty(SortFields.First(s => s.IsActive).Name);
            shown = SortOrders.First(s => s.IsActive).Name == AppResources.Ascending
                ? shown.OrderBy(item => sortField.GetValue(item))
                : shown.OrderByDescending(item => sortField.GetValue(item));
            // Items is rebuilt with fresh, unselected cards each time, so earlier card states are
            // not carried over.
            Items = new ObservableCollection<ItemDisplay>(shown.Select(Display));
            OnPropertyChanged(nameof(Items));
        }

        private string FieldValue(ItemFull item, string field)
        {
            if (field.StartsWith("Custom_"))
                return ItemCustomFields.FirstOrDefault(cf => cf.ItemId == item.ItemId && "Custom_" + cf.CustomFieldId == field)?.Value;
            // An unknown property name or a null value gives null, which the search treats as no
            // match.
            return typeof(ItemFull).GetProperty(field)?.GetValue(item)?.ToString();
        }

        private ItemDisplay Display(ItemFull item)
        {
            return new ItemDisplay
            {
                ItemId = item.ItemId,
                ItemFields = CardText(ItemsCardFieldsOrders, item, field => FieldValue(item, field)),
                Name = item.Name,
                Barcode = item.Barcode,
                Code = item.Code,
                Stock = item.Stock,
                Price = item.Price,
                MeasurementUnit = item.MeasurementUnit,
                Note = item.Note,
                CategoryId = item.CategoryId,
                Tags = item.Tags,
                Image = item.ImagePath,
                PredefinedQuantity = item.PredefinedQuantity,
                NotSelected = true,
                BackgroundColor = Color.White,
                IconBackgroundColor = Color.WhiteSmoke
            };
        }

        /// <summary>
        /// Has to finish before the items are shown, because Display builds card text from this
        /// list.
        /// </summary>
        public async Task LoadItemsCardFieldsCustomLayout() => ItemsCardFieldsOrders = await CardFieldsOrders();

        /// <summary>
        /// The fields the items card layout shows, in its order.
        /// </summary>
        public static async Task<List<ItemsCardFieldOrder>> CardFieldsOrders()
        {
            var saved = PreferencesHelpers.GetItemsCardFieldsCustomLayout();
            var configuration = string.IsNullOrEmpty(saved) ? new List<ItemsCardField>() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemsCardField>>(saved);
            var names = await ItemFieldsConfigurationViewModel.FieldNames(new[] { "Barcode", "Code", "Price", "Stock", "Note", "Category", "Tags", "PredefinedQuantity" });
            // Order is the position among shown fields only. For example, with Barcode shown, Code
            // hidden and Price shown, the result is Barcode 0 and Price 1.
            return ItemFieldsConfigurationViewModel.OrderedFields(names.Keys, configuration.Select(c => c.FieldName))
                .Where(f => configuration.FirstOrDefault(c => c.FieldName == f)?.IsShown ?? true)
                .Select((f, index) => new ItemsCardFieldOrder { FieldName = f, Order = index }).ToList();
        }

        /// <summary>
        /// A card's text as ListItemAddViewModel.SetItemCardFields writes it: the shown fields of
        /// the row (an ItemFull or a ListItemFull) in the layout's order, empty ones left out,
        /// joined by bullets. Custom fields come from customValue.
        /// </summary>
        public static string CardText(IEnumerable<ItemsCardFieldOrder> orders, object row, Func<string, string> customValue)
        {
            // Reads a property by reflection, so it works for any row type; a missing property
            // gives null.
            object Value(string name) => row.GetType().GetProperty(name)?.GetValue(row);
            string Text(string field)
            {
                switch (field)
                {
                    // Convert.ToDecimal turns null into 0, so a price is always present, formatted
                    // as currency in the current culture.
                    case "Price": return Convert.ToDecimal(Value(field)).ToString("C2");
                    // Stock is rounded to a whole number and followed by the unit. Under en-US,
                    // 1234.4 with "kg" gives "1,234 kg".
                    case "Stock": return Convert.ToDecimal(Value(field) ?? 0m).ToString("N0") + " " + Value("MeasurementUnit");
                    case "PredefinedQuantity": return Convert.ToDecimal(Value(field) ?? 0m).ToString("N0");
                    // "a,b" becomes "a, b", and empty or missing tags give "".
                    case "Tags": return Value(field) is string tags && tags.Length > 0 ? string.Join(", ", tags.Split(',')) : "";
                    // Non-string properties give null here and are dropped. Custom keys are
                    // resolved through the delegate the caller passes in.
                    default: return field.StartsWith("Custom_") ? customValue(field) : Value(field) as string;
                }
            }
            // Fields are joined in layout order and empty texts are skipped. Under en-US, Barcode
            // "123" and Price 2.5 give "123 • $2.50".
            return string.Join(" • ", orders.OrderBy(o => o.Order).Select(o => Text(o.FieldName)).Where(t => !string.IsNullOrEmpty(t)));
        }

        public void ExecuteAddItemCommand()
        {
            if (IsNavigating)
                return;
            IsNavigating = true;
            // In limited mode, the limit is checked against the number of items loaded into
            // ItemsList.
            if (App.IsLimited && ItemsList.Count >= App.ItemsLimit)
                MessagingCenter.Send(this, "ItemsLimitReached");
            else
                MessagingCenter.Send(this, "GoToItemAddPage");
        }

        public void ExecuteCollectionViewTapCommand(ItemDisplay item)
        {
            // A long press already selected this item, so its trailing tap must not toggle it
            // back.
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }
            if (IsSelection)
            {
                ToggleSelection(item);
                return;
            }
            if (IsPicker)
            {
                MessagingCenter.Send(this, "CleanUpOnClose");
                // When several origin flags are set, list detail wins over list item add, and list
                // item add over item check.
                MessagingCenter.Send(this, _isFromListDetail ? "ListDetailItemSelected" : _isFromListDetailItemAdd ? "ListDetailItemSelectedItemAdd" : "ItemSelectedItemCheck", item);
            }
            else if (!IsNavigating)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToItemDetail", item.ItemId);
            }
        }

        public void ExecuteCollectionViewLongPressCommand(ItemDisplay item)
        {
            // Pickers never enter selection mode.
            if (IsPicker)
                return;
            _isLongPress = true;
            IsSelection = true;
            ToggleSelection(item);
        }

        public void ExecuteBadgeTapCommand(ItemDisplay item)
        {
            if (IsPicker)
                return;
            IsSelection = true;
            ToggleSelection(item);
        }

        public void ToggleSelection(ItemDisplay item)
        {
            item.IsSelected = !item.IsSelected;
            item.NotSelected = !item.IsSelected;
            item.BackgroundColor = item.IsSelected ? Color.Transparent : Color.White;
            item.IconBackgroundColor = item.IsSelected ? Color.FromHex("#E1F5FE") : Color.WhiteSmoke;
            // The count follows each toggle: +1 when an item becomes selected and -1 when it is
            // deselected.
            SelectedCount += item.IsSelected ? 1 : -1;
            MessagingCenter.Send(this, item.IsSelected ? "ItemsSelectItem" : "ItemsDeselectItem", item);
        }

        public void ExecuteEndSelectionCommand()
        {
            foreach (var item in Items.Where(i => i.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
            }
            SelectedCount = 0;
            IsSelection = false;
            MessagingCenter.Send(this, "ItemsDeselectAllItems");
        }

        /// <summary>
        /// Selects the items the search or filters hide as well, by showing every item selected.
        /// </summary>
        public void LoadAndSelectAllNotShownItems()
        {
            // Each hidden item gets a card that is added on the main thread and selected at once,
            // so SelectedCount rises before the add has run.
            var shown = Items.Select(i => i.ItemId).ToList();
            foreach (var item in ItemsList.Where(i => !shown.Contains(i.ItemId)))
            {
                var display = Display(item);
                Device.BeginInvokeOnMainThread(() => Items.Add(display));
                ToggleSelection(display);
            }
        }

        public async void DeleteItem(int itemId)
        {
            var response = await DependencyService.Get<IItemsService>().DeleteItem(itemId);
            // A failed delete leaves the list as it is.
            if (response.ResponseType == ResponseType.Success)
                await ExecuteLoadItemsCommand();
        }

        public async void DeleteSelectedItems()
        {
            // Items are deleted one at a time, and results are not checked; a single reload
            // follows at the end.
            foreach (var item in Items.Where(i => i.IsSelected).ToList())
                await DependencyService.Get<IItemsService>().DeleteItem(item.ItemId);
            await ExecuteLoadItemsCommand();
        }

        public async void DeleteAllItems()
        {
            // Deletes by the storage stored in preferences, not only the items currently shown.
            await DependencyService.Get<IItemsService>().DeleteAllItemsInStorage(PreferencesHelpers.GetCurrentStorage());
            await ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// The catalogue after an item was added or changed.
        /// </summary>
        public async void RefreshItemDisplay(int itemId)
        {
            // Reloads the whole catalogue rather than updating a single card.
            await ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Writes the storage's items to a CSV file (the item's fields, then its custom fields) and
        /// hands it to the platform's share sheet.
        /// </summary>
        public async void ExportItems()
        {
            try
            {
                var customFieldsResponse = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
                var customFields = customFieldsResponse.ResponseType == ResponseType.Success ? (List<CustomField>)customFieldsResponse.ResponseObject : new List<CustomField>();
                // Headers and values both use these keys through FieldValue, so each column is an
                // ItemFull property.
                var fields = new[] { "Barcode", "Name", "Code", "Price", "Stock", "MeasurementUnit", "Category", "Tags", "Note", "PredefinedQuantity" };
                // Null becomes an empty cell. A value containing a comma or quote is wrapped in
                // quotes with inner quotes doubled, so 5" bolt becomes "5"" bolt". A price written
                // "2,5" in a decimal-comma culture is quoted as well.
                string Csv(string value) => value == null ? "" : value.Contains(",") || value.Contains("\"") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
                // The header row lists the fixed field names, then each custom field's name, in
                // the same order as the value columns.
                var lines = new List<string> { string.Join(",", fields.Concat(customFields.Select(cf => cf.Name)).Select(Csv)) };
                foreach (var item in ItemsList)
                    lines.Add(string.Join(",", fields.Select(f => FieldValue(item, f)).Concat(customFields.Select(cf => FieldValue(item, "Custom_" + cf.CustomFieldId))).Select(Csv)));
                // The file name carries the local time to the second, so repeated exports do not
                // overwrite each other.
                var path = Path.Combine(FileSystem.AppDataDirectory, "Items_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv");
                File.WriteAllLines(path, lines);
                await Share.RequestAsync(new ShareFileRequest { Title = AppResources.Items, File = new ShareFile(path) });
            }
            catch (Exception ex)
            {
                // Any failure, whether in the read, the write or the share, is shown to the user
                // as its message.
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
