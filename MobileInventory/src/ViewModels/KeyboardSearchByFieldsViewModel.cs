/*
 * Builds a checklist of fields that keyboard search can match on and saves the user's choice.
 * LoadFields adds three built-in fields (Barcode, Name, Code) and then one entry per custom item
 * field returned by the custom-fields service. Each entry starts selected when its key appears in
 * a comma-separated preference string. The toggle commands change or record selections, and
 * SaveCommand writes the selected keys back as a comma-separated string before sending a close
 * message. BackCommand sends a different close message and saves nothing.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels.BaseViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class KeyboardSearchByFieldsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only by FieldToggledCommand and never reset inside this class.
        /// </summary>
        public bool HasChanges;
        public Command FieldToggledCommand { get; set; }
        public Command ToogleFieldCommand { get; set; }
        public Command SaveCommand { get; set; }
        public Command BackCommand { get; set; }
        public ObservableCollection<KeyboardSearchByFieldDisplay> Fields { get; set; } = new ObservableCollection<KeyboardSearchByFieldDisplay>();

        public KeyboardSearchByFieldsViewModel()
        {
            FieldToggledCommand = new Command<KeyboardSearchByFieldDisplay>((field) => ExecuteFieldToggledCommand(field));
            ToogleFieldCommand = new Command<KeyboardSearchByFieldDisplay>((field) => ExecuteToogleFieldCommand(field));
            SaveCommand = new Command(() => ExecuteSaveCommand());
            BackCommand = new Command(() => ExecuteBackCommand());

            // LoadFields is async void, so the constructor returns before the custom fields are
            // added; the three built-in fields are added before the first await.
            LoadFields();
        }

        public async void LoadFields()
        {
            var selectedFields = Helpers.Classes.PreferencesHelpers.GetKeyboardSearchByFields();
            // Splits the stored keys for exact matching, so "Barcode,Custom_3" gives ["Barcode",
            // "Custom_3"]; an empty string gives [""], which selects nothing.
            var currentSelectedFields = selectedFields.Split(',').ToList();

            var barcodeField = new KeyboardSearchByFieldDisplay()
            {
                FieldName = "Barcode",
                Name = AppResources.Barcode,
                IsSelected = currentSelectedFields.Contains("Barcode")
            };

            Fields.Add(barcodeField);

            var nameField = new KeyboardSearchByFieldDisplay()
            {
                FieldName = "Name",
                Name = AppResources.Name,
                IsSelected = currentSelectedFields.Contains("Name")
            };

            Fields.Add(nameField);

            var codeField = new KeyboardSearchByFieldDisplay()
            {
                FieldName = "Code",
                Name = AppResources.Code,
                IsSelected = currentSelectedFields.Contains("Code")
            };

            Fields.Add(codeField);

            var customFieldsService = DependencyService.Get<Data.Interfaces.ICustomFieldsService>();
            var customFieldResponse = await customFieldsService.GetCustomFields(CustomFieldFor.Item);

            if(customFieldResponse.ResponseType == ResponseType.Success)
            {
                // On success the response object is cast directly to a list of custom fields.
                var customFields = (List<CustomField>)customFieldResponse.ResponseObject;

                foreach (var customField in customFields)
                {
                    var keyboardSearchByAttributeField = new KeyboardSearchByFieldDisplay()
                    {
                        FieldName = $"Custom_{customField.CustomFieldId}",
                        Name = customField.Name,
                        IsSelected = currentSelectedFields.Contains($"Custom_{customField.CustomFieldId}"),
                    };

                    Fields.Add(keyboardSearchByAttributeField);
                }
            }

            // Raises a change notification for Fields after every entry has been added.
            OnPropertyChanged("Fields");
        }

        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CloseKeyboardSearchByFiedlsPage");
        }

        public void ExecuteFieldToggledCommand(KeyboardSearchByFieldDisplay field)
        {
            HasChanges = true;
        }

        public void ExecuteSaveCommand()
        {
            // Saved keys follow the order of Fields: built-in fields first, then custom fields.
            List<string> selectedFields = Fields.Where((field) => field.IsSelected == true).Select((f) => f.FieldName).ToList();

            // When nothing is selected, no preference is written and the page stays open while an
            // alert is shown.
            if (selectedFields.Count > 0)
            {
                var commaSeparetedFields = string.Join(",", selectedFields);

                Preferences.Set("KeyboardSearchByFields", commaSeparetedFields);

                MessagingCenter.Send(this, "CloseKeyboardSearchByFiedlsPageOnSave");
            }
            else
            {
                var dialogService = DependencyService.Get<Services.IDialogService>();
                dialogService.DisplayAlert(AppResources.NoSearchByFieldsSelected, AppResources.NoKeyboardSearchByFieldsSelectedDescription, AppResources.OK);
            }
        }

        public void ExecuteToogleFieldCommand(KeyboardSearchByFieldDisplay field)
        {
            // Flips the selection directly and does not set HasChanges.
            field.IsSelected = !field.IsSelected;
        }
    }
}
