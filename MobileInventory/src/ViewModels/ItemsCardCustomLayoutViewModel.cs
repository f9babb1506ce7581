/*
 * Lets the user choose which of eight item fields appear on item cards and in what order, and
 * saves that choice as a JSON list in preferences. LoadFields merges the saved list with the
 * current field names into Fields. Toggling a field or changing the collection sets HasChanges.
 * SaveCommand writes Fields back in their present order, then sends the close message.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.ViewModels.BaseViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Chooses which fields an item's card shows and in which order, the way
    /// ListsCardCustomLayoutViewModel does for lists.
    /// </summary>
    public class ItemsCardCustomLayoutViewModel : BaseViewModel
    {
        /// <summary>
        /// True once a field is toggled or Fields changes after loading; LoadFields leaves it
        /// false.
        /// </summary>
        public bool HasChanges;

        public ObservableCollection<ListsCardFieldDisplay> Fields { get; set; } = new ObservableCollection<ListsCardFieldDisplay>();
        public Command ItemsCardFieldToggledCommand { get; }
        public Command SaveCommand { get; }
        public Command BackCommand { get; }

        public ItemsCardCustomLayoutViewModel()
        {
            ItemsCardFieldToggledCommand = new Command<ListsCardFieldDisplay>(field => HasChanges = true);
            SaveCommand = new Command(() =>
            {
                // The position in the list carries the order, since each entry holds only the
                // field name and its shown flag.
                Xamarin.Essentials.Preferences.Set(nameof(AppSettings.ItemsCardFieldsCustomLayout), JsonConvert.SerializeObject(Fields.Select(f => new ItemsCardField { FieldName = f.FieldName, IsShown = f.IsShown }).ToList()));
                MessagingCenter.Send(this, "CloseItemsCardCustomLayoutPageOnSave");
            });
            BackCommand = new Command(() => MessagingCenter.Send(this, "CloseItemsCardCustomLayoutPage"));
            LoadFields();
            Fields.CollectionChanged += (sender, e) => HasChanges = true;
        }

        private async void LoadFields()
        {
            var saved = PreferencesHelpers.GetItemsCardFieldsCustomLayout();
            // A missing or empty preference gives an empty configuration, so every field starts
            // shown, in the default order OrderedFields gives.
            var configuration = string.IsNullOrEmpty(saved) ? new List<ItemsCardField>() : JsonConvert.DeserializeObject<List<ItemsCardField>>(saved);
            var names = await ItemFieldsConfigurationViewModel.FieldNames(new[] { "Barcode", "Code", "Price", "Stock", "Note", "Category", "Tags", "PredefinedQuantity" });
            foreach (var field in ItemFieldsConfigurationViewModel.OrderedFields(names.Keys, configuration.Select(c => c.FieldName)))
                Fields.Add(new ListsCardFieldDisplay { FieldName = field, Name = names[field], IsShown = configuration.FirstOrDefault(c => c.FieldName == field)?.IsShown ?? true });
            OnPropertyChanged(nameof(Fields));
            // LoadFields runs unawaited, so the CollectionChanged handler may already be attached
            // when the Adds run. Resetting the flag here keeps a fresh load from counting as a
            // change.
            HasChanges = false;
        }
    }
}
