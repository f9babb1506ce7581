/*
 * Drives the form for adding or editing one item. The constructor starts Load without awaiting it,
 * so the form fills in as service calls return: in edit mode the stored item's fields, unit,
 * category and tags, otherwise the default measurement unit, and in both cases the list of item
 * custom fields. Numbers stay as text while edited and are parsed back to decimals on save. Saving
 * writes the item, then each custom field value, then broadcasts messages so other screens can
 * reload or close.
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
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Adds an item to the current storage's catalogue, or edits one: its fields, unit, category,
    /// tags, photo and custom fields. Opened from item check, saving also closes that editor.
    /// </summary>
    public class ItemAddViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means a new item is being added; IsEdit and the title follow from it.
        /// </summary>
        private readonly int? _itemId;
        private readonly bool _isFromExamine;
        /// <summary>
        /// Stored custom field values used when the service returns none for the item; null when
        /// the form is built from an Item.
        /// </summary>
        private List<ItemCustomField> _itemCustomFields;
        /// <summary>
        /// The loaded item while editing; save updates this same object, so properties the form
        /// does not set keep their stored values, and a new Item is inserted when this is null.
        /// </summary>
        private Item _item;
        private string name, barcode, code, price, stock, note, predefinedQuantity;
        private ImageSource imageSource;
        /// <summary>
        /// Starts as no photo; the two flags are set as opposites so the view can show either the
        /// image or an empty placeholder.
        /// </summary>
        private bool hasImage, hasNoImage = true;
        private bool isVisibleCategoryLabel, isVisibleMeasurementUnitLabel, isVisibleTagsLabel;
        /// <summary>
        /// Until a real choice is made, each of the three pickers shows its resource title in a
        /// text colour other than black and carries no id; save reads a missing id as no value.
        /// </summary>
        private CategoryDisplay selectedCategory = new CategoryDisplay { Name = AppResources.Category, TextColor = Color.FromHex("9E9E9E") };
        private MeasurementUnitDisplay selectedMeasurementUnit = new MeasurementUnitDisplay { Name = AppResources.MeasurementUnit, TextColor = Color.FromHex("9E9E9E") };
        private TagDisplay selectedTagsString = new TagDisplay { Name = AppResources.Tags, TextColor = Color.FromHex("9E9E9E") };

        public ObservableCollection<CustomFieldDisplay> CustomFields { get; set; } = new ObservableCollection<CustomFieldDisplay>();
        public List<TagDisplay> SelectedTags { get; set; } = new List<TagDisplay>();
        public Command SaveNewItemCommand { get; }
        public string TitleText { get; }
        public bool IsEdit => _itemId.HasValue;
        public string LocalCurrency { get; } = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        public string EditImagePath { get; set; }

        public string Name { get => name; set { name = value; OnPropertyChanged(); } }
        public string Barcode { get => barcode; set { barcode = value; OnPropertyChanged(); } }
        public string Code { get => code; set { code = value; OnPropertyChanged(); } }
        public string Price { get => price; set { price = value; OnPropertyChanged(); } }
        public string Stock { get => stock; set { stock = value; OnPropertyChanged(); } }
        public string Note { get => note; set { note = value; OnPropertyChanged(); } }
        public string PredefinedQuantity { get => predefinedQuantity; set { predefinedQuantity = value; OnPropertyChanged(); } }
        public ImageSource ImageSource { get => imageSource; set { imageSource = value; OnPropertyChanged(); } }
        public bool HasImage { get => hasImage; set { hasImage = value; OnPropertyChanged(); } }
        public bool HasNoImage { get => hasNoImage; set { hasNoImage = value; OnPropertyChanged(); } }
        public bool IsVisibleCategoryLabel { get => isVisibleCategoryLabel; set { isVisibleCategoryLabel = value; OnPropertyChanged(); } }
        public bool IsVisibleMeasurementUnitLabel { get => isVisibleMeasurementUnitLabel; set { isVisibleMeasurementUnitLabel = value; OnPropertyChanged(); } }
        public bool IsVisibleTagsLabel { get => isVisibleTagsLabel; set { isVisibleTagsLabel = value; OnPropertyChanged(); } }
        public CategoryDisplay SelectedCategory { get => selectedCategory; set { selectedCategory = value; OnPropertyChanged(); } }
        public MeasurementUnitDisplay SelectedMeasurementUnit { get => selectedMeasurementUnit; set { selectedMeasurementUnit = value; OnPropertyChanged(); } }
        public TagDisplay SelectedTagsString { get => selectedTagsString; set { selectedTagsString = value; OnPropertyChanged(); } }

        public ItemAddViewModel(List<ItemFull> items, List<ItemCustomField> itemCustomFields, int? itemId)
        {
            _itemId = itemId;
            _itemCustomFields = itemCustomFields;
            // Whichever format is chosen receives the Item resource text as its one argument.
            TitleText = string.Format(itemId.HasValue ? AppResources.EditWithParameter : AppResources.AddWithParameter, AppResources.Item);
            SaveNewItemCommand = new Command(async () => await ExecuteSaveNewItemCommand());
            // Load is async void and not awaited, so the object is returned before its fields are
            // filled; bindings catch up through PropertyChanged.
            Load();
        }

        public ItemAddViewModel(Item item) : this(null, null, item.ItemId)
        {
            // Set after the chained constructor has already started Load; it is read only when
            // saving.
            _isFromExamine = true;
        }

        private async void Load()
        {
            if (_itemId.HasValue)
            {
                // If the service returns no Item, the form stays empty and _item stays null.
                var response = await DependencyService.Get<IItemsService>().GetItem(_itemId.Value);
                _item = response.ResponseObject as Item;
                if (_item != null)
                    await Fill(_item);
            }
            else
            {
                var unit = await DependencyService.Get<IMeasurementUnitsService>().GetDefaultMeasurementUnit();
                // Without a default unit the placeholder stays and its label stays hidden.
                if (unit.ResponseObject is MeasurementUnit defaultUnit)
                {
                    SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = defaultUnit.MeasurementUnitId, Name = defaultUnit.Name, TextColor = Color.Black };
                    IsVisibleMeasurementUnitLabel = true;
                }
            }
            // Started without awaiting; in edit mode it begins only after Fill has finished, so
            // both paths end by building the custom field list.
            _ = ReloadCustomFields();
        }

        private async Task Fill(Item item)
        {
            Name = item.Name;
            Barcode = item.Barcode;
            Code = item.Code;
            // Formatted with the current culture so Number parses it back the same way; for
            // example 12.5 shows as "12,5" under a culture with a comma decimal separator and is
            // saved again as 12.5.
            Price = item.Price.ToString(CultureInfo.CurrentCulture);
            Stock = item.Stock.ToString(CultureInfo.CurrentCulture);
            Note = item.Note;
            PredefinedQuantity = item.PredefinedQuantity.ToString(CultureInfo.CurrentCulture);
            if (!string.IsNullOrEmpty(item.ImagePath))
            {
                EditImagePath = item.ImagePath;
                ImageSource = ImageSource.FromFile(item.ImagePath);
                HasImage = true;
                HasNoImage = false;
            }
            if (!string.IsNullOrEmpty(item.MeasurementUnit))
            {
                var unit = await DependencyService.Get<IMeasurementUnitsService>().GetMeasurementUnit(item.MeasurementUnit);
                // The unit is looked up by name; if none has that name the id is null and the name
                // still shows, but save stores no unit because it keeps a unit only when it has an
                // id.
                SelectedMeasurementUnit = new MeasurementUnitDisplay { MeasurementUnitId = (unit.ResponseObject as MeasurementUnit)?.MeasurementUnitId, Name = item.MeasurementUnit, TextColor = Color.Black };
                IsVisibleMeasurementUnitLabel = true;
            }
            if (item.CategoryId.HasValue)
            {
                var category = await DependencyService.Get<ICategoriesService>().GetCategory(item.CategoryId.Value);
                if (category.ResponseObject is Category found)
                {
                    SelectedCategory = new CategoryDisplay { CategoryId = found.CategoryId, Name = found.Name, TextColor = Color.Black };
                    IsVisibleCategoryLabel = true;
                }
            }
            if (!string.IsNullOrEmpty(item.Tags))
            {
                // Tags are stored as one comma-separated string of names; the matching Tag records
                // become SelectedTags, a failed lookup gives an empty list, and the raw string is
                // still shown.
                var tags = await DependencyService.Get<ITagsService>().GetCertainTags(item.Tags.Split(',').ToList());
                SelectedTags = ((tags.ResponseObject as List<Tag>) ?? new List<Tag>()).Select(t => new TagDisplay { TagId = t.TagId, Name = t.Name }).ToList();
                SelectedTagsString = new TagDisplay { Name = item.Tags, TextColor = Color.Black };
                IsVisibleTagsLabel = true;
            }
        }

        /// <summary>
        /// The item custom fields, with the item's values when it is edited.
        /// </summary>
        public async Task ReloadCustomFields()
        {
            var response = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
            // If the custom field list cannot be fetched, the current rows are left as they are.
            if (response.ResponseType != ResponseType.Success)
                return;
            if (_itemId.HasValue)
            {
                var values = await DependencyService.Get<ICustomFieldsService>().GetItemCustomFields(_itemId.Value);
                // A missing answer keeps the list given to the constructor.
                _itemCustomFields = values.ResponseObject as List<ItemCustomField> ?? _itemCustomFields;
            }
            // Snapshot of what the user has typed, keyed by field id, so a reload keeps unsaved
            // input; a field found here keeps its typed value even when that is null, ahead of any
            // stored value.
            var entered = CustomFields.ToDictionary(cf => cf.CustomFieldId, cf => cf.CFValue);
            var counter = 0;
            CustomFields.Clear();
            foreach (var customField in (List<CustomField>)response.ResponseObject)
            {
                var value = entered.TryGetValue(customField.CustomFieldId, out var typed) ? typed
                    : _itemCustomFields?.Where(v => v.ItemId == _itemId && v.CustomFieldId == customField.CustomFieldId).Select(v => v.Value).FirstOrDefault();
                CustomFields.Add(new CustomFieldDisplay
                {
                    CustomFieldId = customField.CustomFieldId,
                    Name = customField.Name,
                    Keyboard = customField.Type == CustomFieldType.Number ? Keyboard.Numeric : Keyboard.Text,
                    IsEntry = customField.Type != CustomFieldType.Date,
                    IsDatePicker = customField.Type == CustomFieldType.Date,
                    IsNumeric = customField.Type == CustomFieldType.Number,
                    IsScannable = customField.IsScannable,
                    CustomFieldIndex = counter++,
                    CFValue = value
                });
            }
            OnPropertyChanged(nameof(CustomFields));
        }

        /// <summary>
        /// Empty, blank or unparsable text becomes 0; NumberStyles.Number accepts a sign and group
        /// separators, so under an English culture "1,234.5" gives 1234.5.
        /// </summary>
        private static decimal Number(string text) =>
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var number) ? number : 0;

        public async Task ExecuteSaveNewItemCommand()
        {
            // A blank or whitespace-only name stops the save and only shows the Required message.
            if (string.IsNullOrWhiteSpace(Name))
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.Required);
                return;
            }
            var item = _item ?? new Item { StorageId = PreferencesHelpers.GetCurrentStorage() };
            item.Name = Name;
            item.Barcode = Barcode;
            item.Code = Code;
            item.Price = Number(Price);
            item.Stock = Number(Stock);
            item.Note = Note;
            item.PredefinedQuantity = Number(PredefinedQuantity);
            // The placeholder has no id, so an unchosen unit is stored as null rather than as the
            // placeholder title.
            item.MeasurementUnit = SelectedMeasurementUnit?.MeasurementUnitId != null ? SelectedMeasurementUnit.Name : null;
            item.CategoryId = SelectedCategory?.CategoryId;
            // Tags are saved from SelectedTags joined by commas, not from the displayed
            // SelectedTagsString; an empty selection saves null.
            item.Tags = SelectedTags.Count > 0 ? string.Join(",", SelectedTags.Select(t => t.Name)) : null;
            item.ImagePath = HasImage ? EditImagePath : null;

            var items = DependencyService.Get<IItemsService>();
            // On failure the method returns without a message: no custom field values are written
            // and nothing is broadcast.
            var response = _item != null ? await items.UpdateItem(item) : await items.InsertItem(item);
            if (response.ResponseType != ResponseType.Success)
                return;

            var customFields = DependencyService.Get<ICustomFieldsService>();
            foreach (var customField in CustomFields)
            {
                // Uses item.ItemId as it stands after the insert or update. An existing row is
                // updated even when its value is now empty; a new row is written only for
                // non-empty input.
                var existing = await customFields.GetItemCustomField(item.ItemId, customField.CustomFieldId);
                if (existing.ResponseObject is ItemCustomField value)
                {
                    value.Value = customField.CFValue;
                    await customFields.UpdateItemCustomField(value);
                }
                else if (!string.IsNullOrEmpty(customField.CFValue))
                    await customFields.InsertItemCustomField(new ItemCustomField { ItemId = item.ItemId, CustomFieldId = customField.CustomFieldId, Value = customField.CFValue });
            }

            // These messages go out only after the item and its custom field values are written;
            // the last one only when the form was built from an Item.
            MessagingCenter.Send(this, "CleanUpOnClose");
            MessagingCenter.Send(this, "ReloadItemsItemAdd", item.ItemId);
            if (_isFromExamine)
                MessagingCenter.Send(this, "CloseItemAddFromExamine");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
