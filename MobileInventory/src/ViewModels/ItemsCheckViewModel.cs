/*
 * Drives the item check screen. Changing SearchText queries IItemsService and puts matching items
 * into ItemsFromDb. Both CheckScannedItem (used for scans and the return key) and a tapped result
 * end in Examine, which clears the search, sets ExaminedItem and calls FillItemFields.
 * FillItemFields reads the item again and builds ExamineItemsFullFields from _fieldNames and
 * _fieldsConfiguration. Those two are loaded on their own: LoadCustomFields starts from the
 * constructor, and LoadExamineItemsFieldsConfiguration has to run before FillItemFields for the
 * saved order and hidden flags to apply. Results, errors and scanner focus reach the page as
 * MessagingCenter messages.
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
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The check screen: an item is looked up by its scanned or typed code, or found by name, and
    /// the fields the examine configuration shows are listed with its values.
    /// </summary>
    public class ItemsCheckViewModel : INotifyPropertyChanged
    {
        private string searchText;
        private bool isItemSelected, hasImage, areItemsFromDbLoading, isBatchSearchActive;
        private string name;
        private ImageSource imageSource;
        private ItemDisplay selectedItemFromDb;
        /// <summary>
        /// Saved show and order settings. The list stays empty until
        /// LoadExamineItemsFieldsConfiguration runs, and while it is empty every field counts as
        /// shown.
        /// </summary>
        private List<ExamineItemsField> _fieldsConfiguration = new List<ExamineItemsField>();
        /// <summary>
        /// Maps field keys, including "Custom_" plus a custom field id, to display names.
        /// LoadCustomFields fills it asynchronously, and FillItemFields takes both its keys and its
        /// names from here.
        /// </summary>
        private Dictionary<string, string> _fieldNames = new Dictionary<string, string>();
        private ObservableCollection<ItemDisplay> itemsFromDb = new ObservableCollection<ItemDisplay>();

        public bool IsBusy;
        public bool IsScanMode;
        /// <summary>
        /// Null while nothing is examined. FillItemFields replaces it with the copy it reads from
        /// the database.
        /// </summary>
        public Item ExaminedItem { get; set; }
        public string EditImagePath { get; set; }
        public ObservableCollection<ExamineItemFieldDisplay> ExamineItemsFullFields { get; } = new ObservableCollection<ExamineItemFieldDisplay>();
        public Command SelectItemFromDbOnTapCommand { get; }
        public Command SelectItemFromDbOnReturnCommand { get; }

        public string Name { get => name; set { name = value; OnPropertyChanged(); } }
        public bool IsItemSelected { get => isItemSelected; set { isItemSelected = value; OnPropertyChanged(); } }
        public bool HasImage { get => hasImage; set { hasImage = value; OnPropertyChanged(); } }
        public ImageSource ImageSource { get => imageSource; set { imageSource = value; OnPropertyChanged(); } }
        public bool AreItemsFromDbLoading { get => areItemsFromDbLoading; set { areItemsFromDbLoading = value; OnPropertyChanged(); } }
        public bool IsBatchSearchActive { get => isBatchSearchActive; set { isBatchSearchActive = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsVisibleOtherBatchSearch)); } }
        public bool IsVisibleClearBatchSearch => !string.IsNullOrEmpty(SearchText);
        public bool IsVisibleOtherBatchSearch => !IsVisibleClearBatchSearch;
        public ObservableCollection<ItemDisplay> ItemsFromDb { get => itemsFromDb; set { itemsFromDb = value; OnPropertyChanged(); } }
        public ItemDisplay SelectedItemFromDb { get => selectedItemFromDb; set { selectedItemFromDb = value; OnPropertyChanged(); } }

        /// <summary>
        /// Typed text finds items by name, code or barcode; a code ending in a new line is checked.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                // Every assignment starts a search, even one with the same value. Assigning null,
                // as Examine and CheckScannedItem do, empties the result list through the early
                // return in SearchItemsFromDb.
                searchText = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleClearBatchSearch));
                OnPropertyChanged(nameof(IsVisibleOtherBatchSearch));
                SearchItemsFromDb(value);
            }
        }

        public ItemsCheckViewModel()
        {
            SelectItemFromDbOnTapCommand = new Command<ItemDisplay>(ExecuteSelectItemFromDbOnTapCommand);
            SelectItemFromDbOnReturnCommand = new Command(() =>
            {
                // Only non-blank text without a trailing new line is checked here. Text ending in
                // a new line is skipped by this command and by the search.
                if (!string.IsNullOrWhiteSpace(SearchText) && !SearchText.EndsWith("\n"))
                    CheckScannedItem(SearchText);
            });
            LoadCustomFields();
        }

        private async void SearchItemsFromDb(string text)
        {
            // Blank text, or text ending in a new line, hides the result list instead of querying.
            if (string.IsNullOrWhiteSpace(text) || text.EndsWith("\n"))
            {
                IsBatchSearchActive = false;
                ItemsFromDb = new ObservableCollection<ItemDisplay>();
                return;
            }
            AreItemsFromDbLoading = true;
            // The text is split at each single space, so two spaces in a row pass an empty word
            // along with the others.
            var response = await DependencyService.Get<IItemsService>().GetItems(text.Split(' '));
            AreItemsFromDbLoading = false;
            // Drops a response whose text is no longer in the box. For example, if "ab" is still
            // loading when the user types "abc", the late "ab" results are ignored and cannot
            // overwrite the newer list.
            if (response.ResponseType == ResponseType.Success && SearchText == text)
            {
                // On success the response object is cast to List<Item>, and at most the configured
                // number of results is kept.
                ItemsFromDb = new ObservableCollection<ItemDisplay>(((List<Item>)response.ResponseObject).Take(PreferencesHelpers.GetNumberOfResultsOnSearch())
                    .Select(i => new ItemDisplay { ItemId = i.ItemId, Name = i.Name, Barcode = i.Barcode, Code = i.Code }));
                IsBatchSearchActive = true;
            }
        }

        public async void ExecuteSelectItemFromDbOnTapCommand(ItemDisplay item)
        {
            if (item == null)
                return;
            // The tapped entry holds only display data, so the full item is read by id before it
            // is examined.
            var response = await DependencyService.Get<IItemsService>().GetItem(item.ItemId);
            Examine(response.ResponseObject as Item);
        }

        /// <summary>
        /// Looks the code up as the scanner settings say (a GTIN-14 as its EAN-13 when that is on).
        /// </summary>
        public async void CheckScannedItem(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            barcode = barcode.Trim();
            // Only a 14-character, all-digit code is converted, and only when the GTIN-14 setting
            // is on. Anything else, such as a 13-digit EAN, is looked up as typed.
            if (barcode.Length == 14 && barcode.All(char.IsDigit) && PreferencesHelpers.GetHandleGtin14Barcodes())
                barcode = DependencyService.Get<IBarcodeService>().CalculateBarcodeFromGtin14(barcode);
            var response = await DependencyService.Get<IItemsService>().GetItemByScanner(barcode);
            var item = response.ResponseObject as Item;
            if (item == null)
            {
                // Clearing the text also empties the result list, so the error is not shown over
                // stale matches.
                SearchText = null;
                // The sound is played on the main thread, and no sound is played if no IPlaySound
                // service is registered.
                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IPlaySound>()?.PlayErrorSound());
                MessagingCenter.Send(this, "DisplayItemNotFound", AppResources.NoSuchItemInDatabase);
                return;
            }
            Examine(item);
        }

        private void Examine(Item item)
        {
            // The search is cleared first so the result list closes. ExaminedItem is then set
            // because FillItemFields reads its ItemId.
            SearchText = null;
            ExaminedItem = item;
            FillItemFields();
            // FillItemFields is async void, so these messages go out before the field values have
            // been read.
            MessagingCenter.Send(this, "ReenableDataWedgeScanner");
            MessagingCenter.Send(this, "RefocusEntry");
        }

        public async Task LoadExamineItemsFieldsConfiguration()
        {
            var saved = PreferencesHelpers.GetExamineItemsFieldsConfiguration();
            _fieldsConfiguration = string.IsNullOrEmpty(saved) ? new List<ExamineItemsField>() : JsonConvert.DeserializeObject<List<ExamineItemsField>>(saved);
            // Nothing here awaits real work; the method only completes the returned task so
            // callers can await it.
            await Task.CompletedTask;
        }

        /// <summary>
        /// The names of the item's fields and custom fields.
        /// </summary>
        public async void LoadCustomFields()
        {
            // Image and Name are left out because they have their own properties (ImageSource,
            // Name) rather than rows in the field list.
            _fieldNames = await ItemFieldsConfigurationViewModel.FieldNames(ItemFieldsConfigurationViewModel.ItemFieldNames.Where(f => f != "Image" && f != "Name"));
            // Covers an item that was examined before the names arrived, whose field list was
            // built without them.
            if (ExaminedItem != null)
                FillItemFields();
        }

        /// <summary>
        /// Reads the examined item again and lists the shown fields with its values.
        /// </summary>
        public async void FillItemFields()
        {
            if (ExaminedItem == null)
                return;
            var response = await DependencyService.Get<IItemsService>().GetItem(ExaminedItem.ItemId);
            // The item may have been deleted since it was scanned; in that case the screen is
            // cleared instead.
            if (!(response.ResponseObject is Item item))
            {
                Clear();
                return;
            }
            ExaminedItem = item;
            Name = item.Name;
            EditImagePath = item.ImagePath;
            HasImage = !string.IsNullOrEmpty(item.ImagePath);
            ImageSource = HasImage ? ImageSource.FromFile(item.ImagePath) : null;
            // Keys match the field keys in _fieldNames. Numbers are formatted in the current
            // culture, so a price of 2.5 reads "2,5" under a culture that uses a decimal comma.
            var values = new Dictionary<string, string>
            {
                ["Barcode"] = item.Barcode,
                ["Code"] = item.Code,
                ["Price"] = item.Price.ToString(CultureInfo.CurrentCulture),
                ["Stock"] = item.Stock.ToString(CultureInfo.CurrentCulture),
                ["Note"] = item.Note,
                ["PredefinedQuantity"] = item.PredefinedQuantity.ToString(CultureInfo.CurrentCulture),
                ["MeasurementUnit"] = item.MeasurementUnit,
                ["Tags"] = item.Tags
            };
            if (item.CategoryId.HasValue)
                values["Category"] = ((await DependencyService.Get<ICategoriesService>().GetCategory(item.CategoryId.Value)).ResponseObject as Category)?.Name;
            var customValues = await DependencyService.Get<ICustomFieldsService>().GetItemCustomFields(item.ItemId);
            // Custom values use the same "Custom_" plus id keys as ItemsViewModel.FieldValue. A
            // failed read adds none.
            foreach (var value in customValues.ResponseObject as List<ItemCustomField> ?? new List<ItemCustomField>())
                values["Custom_" + value.CustomFieldId] = value.Value;
            // The list is cleared only after all the reads, so the previous values stay visible
            // until the new ones are ready.
            ExamineItemsFullFields.Clear();
            foreach (var field in ItemFieldsConfigurationViewModel.OrderedFields(_fieldNames.Keys, _fieldsConfiguration.Select(c => c.FieldName)))
                if (_fieldsConfiguration.FirstOrDefault(c => c.FieldName == field)?.IsShown ?? true)
                    ExamineItemsFullFields.Add(new ExamineItemFieldDisplay { FieldName = field, Name = _fieldNames[field], FieldValue = values.TryGetValue(field, out var text) ? text : null });
            IsItemSelected = true;
        }

        public async void DeleteExaminedItem()
        {
            // Needs an examined item, because ExaminedItem.ItemId is read directly. On failure the
            // item stays on screen.
            var response = await DependencyService.Get<IItemsService>().DeleteItem(ExaminedItem.ItemId);
            if (response.ResponseType == ResponseType.Success)
                Clear();
        }

        /// <summary>
        /// Returns the screen to its empty state after a delete, or when the examined item is gone.
        /// </summary>
        private void Clear()
        {
            ExaminedItem = null;
            IsItemSelected = false;
            Name = null;
            HasImage = false;
            ExamineItemsFullFields.Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
