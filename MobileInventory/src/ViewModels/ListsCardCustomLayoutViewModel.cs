/*
 * Builds the ordered list of fields a list card can show, and lets the user hide fields and save
 * the order and visibility. The constructor wires the commands and starts an async load. The load
 * reads custom fields for lists from ICustomFieldsService and merges them with a saved JSON
 * layout, or with four built-in fields when none is saved. It then appends any custom field not
 * yet present. Hiding a field moves it to the end, and any collection change marks HasChanges.
 * Save writes FieldName and IsShown per field to preferences and sends a close message. Back sends
 * a different message without saving.
 */
using System;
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
    public class ListsCardCustomLayoutViewModel : BaseViewModel
    {
        /// <summary>
        /// Set true by toggles and by any add, move or remove in Fields; reset to false at the end
        /// of loading.
        /// </summary>
        public bool HasChanges = false;
        /// <summary>
        /// True while a toggle runs; a later toggle polls every 25 ms until it clears, so moves
        /// happen one at a time.
        /// </summary>
        private bool _toogling;

        public ObservableCollection<ListsCardFieldDisplay> Fields { get; set; } = new ObservableCollection<ListsCardFieldDisplay>();

        public Command ListsCardFieldToggledCommand { get; set; }
        public Command SaveCommand { get; set; }
        public Command BackCommand { get; set; }

        public ListsCardCustomLayoutViewModel()
        {
            ListsCardFieldToggledCommand = new Command<ListsCardFieldDisplay>((field) => ExecuteListsCardFieldToggledCommand(field));
            SaveCommand = new Command(() => ExecuteSaveCommand());
            BackCommand = new Command(() => ExecuteBackCommand());
            // LoadListsCardFields is async void, so the constructor returns before loading
            // finishes and cannot observe its exceptions.
            LoadListsCardFields();
            Fields.CollectionChanged += Fields_CollectionChanged;
        }

        private async void LoadListsCardFields()
        {
            ICustomFieldsService service = DependencyService.Get<ICustomFieldsService>();
            ServiceResponse response = await service.GetCustomFields(CustomFieldFor.List);
            // On any other response type Fields stays empty, but the notification and HasChanges
            // reset below still run.
            if (response.ResponseType == ResponseType.Success)
            {
                // Assumes ResponseObject is a List<CustomField>; any other type throws
                // InvalidCastException here.
                List<CustomField> customFields = (List<CustomField>)response.ResponseObject;
                string json = PreferencesHelpers.GetListsCardFieldsCustomLayout();
                if (!string.IsNullOrEmpty(json))
                {                 
                    List<ListsCardField> fields = JsonConvert.DeserializeObject<List<ListsCardField>>(json);
                    foreach (var item in fields)
                    {
                        // Saved entries whose name cannot be resolved, such as a deleted custom
                        // field, are skipped, so they disappear on the next save.
                        string name = GetFieldName(item.FieldName, customFields);
                        if (name != null)
                        {
                            var field = new ListsCardFieldDisplay() { FieldName = item.FieldName, IsShown = item.IsShown, Name = name };
                            Fields.Add(field);
                        }
                    }
                }
                else
                {
                    // With no saved layout the four built-ins come first in this order, and the
                    // loop below appends every custom field after them.
                    Fields.Add(new ListsCardFieldDisplay() { FieldName = "Date", IsShown = true, Name = AppResources.Date });
                    Fields.Add(new ListsCardFieldDisplay() { FieldName = "Note", IsShown = true, Name = AppResources.Note });
                    Fields.Add(new ListsCardFieldDisplay() { FieldName = "User", IsShown = true, Name = AppResources.User });
                    Fields.Add(new ListsCardFieldDisplay() { FieldName = "Document", IsShown = true, Name = AppResources.Document });
                }

                foreach (var item in customFields)
                {
                    // For a custom field with id 7 the key is "Custom_7". If the saved layout
                    // already has it, it keeps its saved place and visibility; otherwise it is
                    // appended as shown.
                    if (Fields.Where(f => f.FieldName == "Custom_" + item.CustomFieldId.ToString()).FirstOrDefault() == null)
                    {
                        Fields.Add(new ListsCardFieldDisplay() { FieldName = "Custom_" + item.CustomFieldId.ToString(), IsShown = true, Name = item.Name });
                    }
                }
            }
            OnPropertyChanged(nameof(Fields));
            // If the service call completes asynchronously, the handler attached in the
            // constructor is already active and every Add above sets HasChanges; this reset keeps
            // a freshly loaded list unmodified.
            HasChanges = false;
        }

        public void ExecuteSaveCommand()
        {
            List<ListsCardField> fields = new List<ListsCardField>();
            foreach (var field in Fields)
            {
                // The list order is what gets saved, so moves made by toggling persist.
                fields.Add(new ListsCardField() { FieldName = field.FieldName, IsShown = field.IsShown });
            }
            string json = JsonConvert.SerializeObject(fields);
            Xamarin.Essentials.Preferences.Set("ListsCardFieldsCustomLayout", json);
            // This message differs from the one Back sends, so a listener can tell a save from a
            // cancel.
            MessagingCenter.Send(this, "CloseListsCardCustomLayoutPageOnSave");
        }

        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CloseListsCardCustomLayoutPage");
        }

        public async void ExecuteListsCardFieldToggledCommand(ListsCardFieldDisplay field)
        {
            while (_toogling) await Task.Delay(25);
            _toogling = true;

            // Only a field that is now hidden is moved. For example, hiding the second of five
            // fields moves it from index 1 to index 4. Showing a field again leaves it where it
            // is.
            if (!field.IsShown)
            {
                int index = Fields.IndexOf(field);
                // Move raises CollectionChanged, which also sets HasChanges through the handler.
                Fields.Move(index, Fields.Count - 1);
            }

            // Set here as well, so showing a field again, which moves nothing, still counts as a
            // change.
            HasChanges = true;
            _toogling = false;
        }

        private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            HasChanges = true;
        }

        private string GetFieldName(string fieldName, List<CustomField> customFields)
        {
            if (fieldName == "Date")
            {
                return AppResources.Date;
            }
            if (fieldName == "Note")
            {
                return AppResources.Note;
            }
            if (fieldName == "User")
            {
                return AppResources.User;
            }
            if (fieldName == "Document")
            {
                return AppResources.Document;
            }
            // For keys containing "Custom_", the text after the last underscore is taken as the
            // custom field id.
            if (fieldName.Contains("Custom_"))
            {
                string id = fieldName.Split('_').LastOrDefault();
                // int.Parse throws FormatException if that suffix is not an integer, such as
                // "Custom_x", and it runs again for each custom field checked.
                CustomField customField = customFields.Where(c => c.CustomFieldId == int.Parse(id)).FirstOrDefault();
                if (customField != null)
                {
                    return customField.Name;
                }
            }

            // Null signals an unresolvable key; the loader drops such entries.
            return null;
        }
    }
}
