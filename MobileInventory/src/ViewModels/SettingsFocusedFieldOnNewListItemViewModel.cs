/*
 * Builds the list of item fields a user can pick as the one focused when a new list item is
 * created, and saves that pick. The constructor wires two commands and starts LoadFields.
 * LoadFields fetches the item custom fields through the dependency service, adds them after six
 * fixed fields, marks the one matching the stored preference and moves it to the top. Tapping a
 * field writes its FieldName to Xamarin.Essentials preferences. Both that and the back command
 * then send a MessagingCenter close message for the page.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.ViewModels.BaseViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class SettingsFocusedFieldOnNewListItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for the highlighted row; it stays null when the load fails or no field
        /// matches the stored preference.
        /// </summary>
        private FieldDisplay selectedField;
        public FieldDisplay SelectedField
        {
            get
            {
                return selectedField;
            }
            set
            {
                if (selectedField != value)
                {
                    selectedField = value;
                    OnPropertyChanged(nameof(SelectedField));
                }
            }
        }

        public Command FieldSelectCommand { get; set; }
        public Command BackCommand { get; set; }

        /// <summary>
        /// LoadFields replaces this collection wholesale at its end, so bindings must follow the
        /// property rather than this first instance.
        /// </summary>
        public ObservableCollection<FieldDisplay> Fields { get; set; } = new ObservableCollection<FieldDisplay>();

        public SettingsFocusedFieldOnNewListItemViewModel()
        {
            // The command parameter is the tapped FieldDisplay, whose FieldName
            // ExecuteFieldSelectCommand reads.
            FieldSelectCommand = new Command<FieldDisplay>((FieldDisplay tappedItem) =>
            {
                ExecuteFieldSelectCommand(tappedItem);
            });

            BackCommand = new Command(() =>
            {
                ExecuteBackCommand();
            });

            // LoadFields is async void, so the constructor returns before the fetch finishes;
            // Fields and SelectedField are filled in later and announced through property-change
            // notifications.
            LoadFields();
        }

        public async void LoadFields()
        {
            var response = await DependencyService.Get<ICustomFieldsService>().GetCustomFields(CustomFieldFor.Item);

            // On any other response type no fields are added, so the final reorder yields an empty
            // list and SelectedField becomes null.
            if (response.ResponseType == ResponseType.Success)
            {
                List<CustomField> resCode = (List<CustomField>)response.ResponseObject;
                // FieldName is the fixed key stored in preferences, while Name is the localized
                // label; IconText is the label's first character in upper case.
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Quantity",
                    Name = AppResources.Quantity,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Quantity.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Barcode",
                    Name = AppResources.Barcode,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Barcode.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Name",
                    Name = AppResources.Name,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Name.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Code",
                    Name = AppResources.Code,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Code.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Price",
                    Name = AppResources.Price,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Price.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;
                Fields.Add(new FieldDisplay()
                {
                    FieldName = "Note",
                    Name = AppResources.Note,
                    IsSelected = false,
                    IconBackgroundColor = Color.WhiteSmoke,
                    IconText = AppResources.Note.First().ToString().ToUpper(),
                    TextColor = Color.Black
                }); ;

                // Custom fields follow the six built-in ones in the order the service returns
                // them; a field with CustomFieldId 12 gets the key "Custom_12". First() throws on
                // an empty Name, so each custom name needs at least one character.
                foreach (var customField in resCode)
                {
                    Fields.Add(new FieldDisplay()
                    {
                        FieldName = "Custom_" + customField.CustomFieldId.ToString(),
                        Name = customField.Name,
                        IsSelected = false,
                        IconBackgroundColor = Color.WhiteSmoke,
                        IconText = customField.Name.First().ToString().ToUpper(),
                        TextColor = Color.Black
                    });
                }

                // At most one entry is flagged, because FirstOrDefault takes only the first match;
                // a missing or unknown setting leaves every field unselected.
                string currentSetting = PreferencesHelpers.GetFocusedFieldOnNewListItem();
                var currentField = Fields.Where(f => f.FieldName == currentSetting).FirstOrDefault();
                if (currentField != null)
                {
                    currentField.IsSelected = true;
                }

            }

            // OrderByDescending is a stable sort, so only the flagged field moves to the front.
            // With "Price" saved, the order becomes Price, Quantity, Barcode, Name, Code, Note,
            // then the custom fields. A new collection is built, so the notification that follows
            // is what lets bound views see it.
            Fields = new ObservableCollection<FieldDisplay>(Fields.OrderByDescending(u => u.IsSelected));
            OnPropertyChanged(nameof(Fields));
            // The pick comes from the reordered list, so when a match exists it is the first
            // element.
            SelectedField = Fields.Where(f => f.IsSelected).FirstOrDefault();
        }

        /// <summary>
        /// Persists the tapped field's key and asks the page to close, without changing IsSelected
        /// or SelectedField.
        /// </summary>
        public void ExecuteFieldSelectCommand(FieldDisplay tappedItem)
        {
            Preferences.Set("FocusedFieldOnNewListItem", tappedItem.FieldName);
            MessagingCenter.Send(this, "CloseFocusedFieldOnNewListItemPage");
        }

        /// <summary>
        /// Closes without writing anything, so the stored preference stays as it was.
        /// </summary>
        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CloseFocusedFieldOnNewListItemPage");
        }
    }
}
