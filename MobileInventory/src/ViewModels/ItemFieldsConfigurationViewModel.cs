using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels.BaseViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Chooses which fields the item form has and in which order. The saved order is the order of
    /// the list; fields the saved configuration does not name follow in their default order.
    /// </summary>
    public class ItemFieldsConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// The item's own fields, in their default order.
        /// </summary>
        public static readonly string[] ItemFieldNames = { "Barcode", "Name", "Code", "Price", "Stock", "Note", "PredefinedQuantity", "MeasurementUnit", "Category", "Tags", "Image" };

        public bool HasChanges;

        public ObservableCollection<ItemFieldDisplay> Fields { get; set; } = new ObservableCollection<ItemFieldDisplay>();
        public Command ItemFieldToggledCommand { get; }
        public Command SaveCommand { get; }
        public Command BackCommand { get; }

        public ItemFieldsConfigurationViewModel()
        {
            ItemFieldToggledCommand = new Command<ItemFieldDisplay>(field => HasChanges = true);
            SaveCommand = new Command(() =>
            {
                Xamarin.Essentials.Preferences.Set(nameof(AppSettings.ItemFieldsConfiguration), JsonConvert.SerializeObject(Fields.Select(f => new ItemField { FieldName = f.FieldName, IsUsed = f.IsUsed }).ToList()));
                MessagingCenter.Send(this, "CloseItemFieldsConfigurationPageOnSave");
            });
            BackCommand = new Command(() => MessagingCenter.Send(this, "CloseItemFieldsConfigurationPage"));
            LoadFields();
            Fields.CollectionChanged += (sender, e) => HasChanges = true;
        }

        private async void LoadFields()
        {
            var saved = PreferencesHelpers.GetItemFieldsConfiguration();
            var configuration = string.IsNullOrEmpty(saved) ? new List<ItemField>() : JsonConvert.DeserializeObject<List<ItemField>>(saved);
            var names = await FieldNames(ItemFieldNames);
            foreach (var field in OrderedFields(names.Keys, configuration.Select(c => c.FieldName)))
                Fields.Add(new ItemFieldDisplay { FieldName = field, Name = names[field], IsUsed = configuration.FirstOrDefault(c => c.FieldName == field)?.IsUsed ?? true });
            OnPropertyChanged(nameof(Fields));
            HasChanges = false;
        }

        /// <summary>
        /// The saved fields that still exist, in their saved order, then the others.
        /// </summary>
        public static IEnumerable<string> OrderedFields(IEnumerable<string> fields, IEnumerable<string> saved)
        {
            var all = fields.ToList();
            return saved.Where(all.Contains).Concat(all.Where(f => !saved.Contains(f))).ToList();
        }

        /// <summary>
        /// The localized name of each of the item's own fields given, then of each item custom
        /// field (keyed "Custom_" and its id).
        /// </summary>
        public static async Task<Dictionary<string, string>> FieldNames(IEnumerable<string> itemFields)
        {
            var names = itemFields.ToDictionary(f => f, f => AppResources.ResourceManager.GetString(f, AppResources.Culture) ?? f);
            var response = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);
            if (response.ResponseType == ResponseType.Success)
                foreach (var customField in (List<CustomField>)response.ResponseObject)
                    names["Custom_" + customField.CustomFieldId] = customField.Name;
            return names;
        }
    }
}
