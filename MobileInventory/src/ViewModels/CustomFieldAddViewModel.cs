/*
 * Backs the page that adds or edits one custom field. The constructor fills the two radio groups
 * from the enums and preselects Text and the kind implied by the opening page. When an id is
 * passed, it then loads that field and overwrites those choices. Choices are kept as localized
 * names, and ExecuteSaveCustomFieldCommand maps them back to enum values before inserting or
 * updating through ICustomFieldsService. After a successful store it sends reload and close
 * messages, chosen by where the page was opened from.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Adds or edits a custom field: its name, its type (text, number or date), what it is for
    /// (items or lists) and whether it can be scanned (text fields only). Opened from the item or
    /// list add page, the field is for that kind and the choice is hidden.
    /// </summary>
    public class CustomFieldAddViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Origin flags: they hide the For choice and decide which reload message saving sends.
        /// </summary>
        private readonly bool _isFromItemAdd;
        private readonly bool _isFromListAdd;
        /// <summary>
        /// Null until LoadCustomField succeeds; saving then updates this object instead of a new
        /// one.
        /// </summary>
        private CustomField _editCustomField;
        private string name;
        private string selectedType;
        private string selectedCustomFieldFor;
        private bool isTextField;
        private bool isScannable;

        public ObservableCollection<CustomFieldTypeDisplay> CustomFieldTypes { get; } = new ObservableCollection<CustomFieldTypeDisplay>();
        public ObservableCollection<CustomFieldForDisplay> CustomFieldFors { get; } = new ObservableCollection<CustomFieldForDisplay>();

        public Command SaveCustomFieldCommand { get; }
        public Command CancelAddCustomFieldCommand { get; }

        public bool IsEdit { get; }
        public string ViewTitle { get; }
        /// <summary>
        /// True only when the page is opened on its own, neither from the item page nor from the
        /// list page.
        /// </summary>
        public bool IsNotCustomFieldForPreselected => !_isFromItemAdd && !_isFromListAdd;

        public string Name
        {
            get => name;
            set { name = value; OnPropertyChanged(); }
        }

        public string SelectedType
        {
            get => selectedType;
            set { selectedType = value; OnPropertyChanged(); }
        }

        public string SelectedCustomFieldFor
        {
            get => selectedCustomFieldFor;
            set { selectedCustomFieldFor = value; OnPropertyChanged(); }
        }

        public bool IsTextField
        {
            get => isTextField;
            set
            {
                isTextField = value;
                // Turning text off also clears IsScannable, before this property is reported, so
                // only text fields can stay scannable.
                if (!value)
                    IsScannable = false;
                OnPropertyChanged();
            }
        }

        public bool IsScannable
        {
            get => isScannable;
            set { isScannable = value; OnPropertyChanged(); }
        }

        public CustomFieldAddViewModel(int? customFieldId, bool isFromItemAdd, bool isFromListAdd)
        {
            _isFromItemAdd = isFromItemAdd;
            _isFromListAdd = isFromListAdd;
            IsEdit = customFieldId.HasValue;
            ViewTitle = string.Format(IsEdit ? AppResources.EditWithParameter : AppResources.AddWithParameter, AppResources.CustomField);
            SaveCustomFieldCommand = new Command(() => ExecuteSaveCustomFieldCommand());
            CancelAddCustomFieldCommand = new Command(() => MessagingCenter.Send(this, "PopCustomFieldAddPage"));

            // One key per group makes its buttons mutually exclusive; types and For values form
            // separate groups.
            var typesKey = new SfRadioGroupKey();
            foreach (CustomFieldType type in Enum.GetValues(typeof(CustomFieldType)))
                CustomFieldTypes.Add(new CustomFieldTypeDisplay { Id = (int)type, Name = type.GetLocalizedEnum(), GroupKey = typesKey });
            var forKey = new SfRadioGroupKey();
            foreach (CustomFieldFor customFieldFor in Enum.GetValues(typeof(CustomFieldFor)))
                CustomFieldFors.Add(new CustomFieldForDisplay { Name = customFieldFor.GetLocalizedEnum(), GroupKey = forKey });

            // Defaults: Text, and List when opened from the list page, otherwise Item.
            Select(CustomFieldType.Text, isFromListAdd ? CustomFieldFor.List : CustomFieldFor.Item);
            // The load runs asynchronously, so the defaults show until the stored field arrives.
            if (IsEdit)
                LoadCustomField(customFieldId.Value);
        }

        private void Select(CustomFieldType type, CustomFieldFor customFieldFor)
        {
            // The selection is kept as the localized name; saving looks up the enum value whose
            // localized name equals it.
            SelectedType = type.GetLocalizedEnum();
            IsTextField = type == CustomFieldType.Text;
            SelectedCustomFieldFor = customFieldFor.GetLocalizedEnum();
            // Types are matched by enum number, For values by localized name.
            foreach (var item in CustomFieldTypes)
                item.IsSelected = item.Id == (int)type;
            foreach (var item in CustomFieldFors)
                item.IsSelected = item.Name == SelectedCustomFieldFor;
        }

        private async void LoadCustomField(int customFieldId)
        {
            var response = await DependencyService.Get<ICustomFieldsService>().GetCustomField(customFieldId);
            // On any other response the defaults stay in place.
            if (response.ResponseType == ResponseType.Success && response.ResponseObject is CustomField customField)
            {
                _editCustomField = customField;
                Name = customField.Name;
                Select(customField.Type, customField.CustomFieldFor);
                // Set after Select, because Select sets IsTextField, which can clear IsScannable.
                IsScannable = customField.IsScannable;
            }
        }

        public async void ExecuteSaveCustomFieldCommand()
        {
            // Only an empty name stops here; a name made of spaces passes.
            if (string.IsNullOrEmpty(Name))
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.Required);
                return;
            }
            var customField = _editCustomField ?? new CustomField();
            customField.Name = Name;
            // SelectedType and SelectedCustomFieldFor must each equal the localized name of some
            // enum value, since First requires a match.
            customField.Type = Enum.GetValues(typeof(CustomFieldType)).Cast<CustomFieldType>().First(t => t.GetLocalizedEnum() == SelectedType);
            customField.CustomFieldFor = Enum.GetValues(typeof(CustomFieldFor)).Cast<CustomFieldFor>().First(f => f.GetLocalizedEnum() == SelectedCustomFieldFor);
            // A non-text field is always saved as not scannable.
            customField.IsScannable = IsTextField && IsScannable;
            var service = DependencyService.Get<ICustomFieldsService>();
            var response = IsEdit ? await service.UpdateCustomField(customField) : await service.InsertCustomField(customField);
            // On a failed store the page stays open and no message is sent.
            if (response.ResponseType != ResponseType.Success)
                return;

            if (_isFromItemAdd)
                MessagingCenter.Send(this, "ReloadCustomFieldsItemAdd");
            else if (_isFromListAdd)
                MessagingCenter.Send(this, "ReloadCustomFieldsListAdd");
            else
                MessagingCenter.Send(this, "ReloadCustomFields");
            // Sent every time, after the origin-specific reload and before the page is closed.
            MessagingCenter.Send(this, "ReloadCustomFieldsItemsCheck");
            MessagingCenter.Send(this, "PopCustomFieldAddPage");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
