/*
 * Lets the user choose which item fields the check screen lists and in what order, saving the
 * choice as a JSON list in preferences. LoadFields combines the saved entries with the names of
 * every item field except Image and Name. Toggles and collection changes set HasChanges.
 * SaveCommand stores the list in its current order, which ItemsCheckViewModel reads back through
 * LoadExamineItemsFieldsConfiguration.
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
    /// Chooses which fields the item check screen shows and in which order.
    /// </summary>
    public class ItemsExamineFieldConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by any toggle or reorder after loading; LoadFields leaves it false.
        /// </summary>
        public bool HasChanges;

        public ObservableCollection<ListsCardFieldDisplay> ExamineItemsFields { get; set; } = new ObservableCollection<ListsCardFieldDisplay>();
        public Command ExamineItemsFieldToggledCommand { get; }
        public Command SaveCommand { get; }
        public Command BackCommand { get; }

        public ItemsExamineFieldConfigurationViewModel()
        {
            ExamineItemsFieldToggledCommand = new Command<ListsCardFieldDisplay>(field => HasChanges = true);
            SaveCommand = new Command(() =>
            {
                // The order is kept only as each entry's position, with the field name and shown
                // flag stored beside it.
                Xamarin.Essentials.Preferences.Set(nameof(AppSettings.ExamineItemsFieldsConfiguration), JsonConvert.SerializeObject(ExamineItemsFields.Select(f => new ExamineItemsField { FieldName = f.FieldName, IsShown = f.IsShown }).ToList()));
                MessagingCenter.Send(this, "CloseItemsExamineFieldConfigurationPageOnSave");
            });
            BackCommand = new Command(() => MessagingCenter.Send(this, "CloseItemsExamineFieldConfigurationPage"));
            LoadFields();
            ExamineItemsFields.CollectionChanged += (sender, e) => HasChanges = true;
        }

        private async void LoadFields()
        {
            var saved = PreferencesHelpers.GetExamineItemsFieldsConfiguration();
            // A missing or empty preference means no entries, so every field is listed as shown.
            var configuration = string.IsNullOrEmpty(saved) ? new List<ExamineItemsField>() : JsonConvert.DeserializeObject<List<ExamineItemsField>>(saved);
            var names = await ItemFieldsConfigurationViewModel.FieldNames(ItemFieldsConfigurationViewModel.ItemFieldNames.Where(f => f != "Image" && f != "Name"));
            foreach (var field in ItemFieldsConfigurationViewModel.OrderedFields(names.Keys, configuration.Select(c => c.FieldName)))
                ExamineItemsFields.Add(new ListsCardFieldDisplay { FieldName = field, Name = names[field], IsShown = configuration.FirstOrDefault(c => c.FieldName == field)?.IsShown ?? true });
            OnPropertyChanged(nameof(ExamineItemsFields));
            // The collection handler can fire during the Adds because LoadFields is not awaited.
            // Resetting the flag keeps loading from counting as an edit.
            HasChanges = false;
        }
    }
}
