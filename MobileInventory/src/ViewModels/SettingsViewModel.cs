/*
 * Every bool, int and string setting has a getter that reads PreferencesHelpers on each access, so
 * it always shows what is currently stored. Its setter goes through a Set overload, which writes
 * Preferences and raises the change for the calling property. Properties that enable other toggles
 * also raise the dependent Is*Enabled property. The constructor starts LoadFieldNames, which is
 * async void. It rebuilds the input-method radio list, then maps stored field keys (built-in names
 * and "Custom_{id}") to display names. The custom-field names are only known after the
 * custom-field service call completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Backs the settings pages. Each setting reads its preference through PreferencesHelpers and
    /// stores a change under its AppSettings name at once. The Selected* texts and the focused
    /// field and tab are the localized names shown for the stored values; LoadFieldNames refreshes
    /// them.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing fields hold localized display text, not the stored preference keys.
        /// </summary>
        private string selectedInputMethod;
        private string selectedScannerSearchByFields;
        private string selectedKeyboardSearchByFields;
        private string focusedFieldOnNewListItem;
        private string focusedTabOnListDetail;

        public ObservableCollection<InputMethodDisplay> InputMethods { get; } = new ObservableCollection<InputMethodDisplay>();
        /// <summary>
        /// Only the three built-in scanner fields are listed here; custom fields show up only in
        /// the SelectedScannerSearchByFields text.
        /// </summary>
        public ObservableCollection<ScannerSearchByField> ScannerSearchByFields { get; } = new ObservableCollection<ScannerSearchByField>();

        public SettingsViewModel()
        {
            LoadFieldNames();
        }

        public bool IsZebraDevice => App.IsZebraDevice;

        public string SelectedInputMethod
        {
            get => selectedInputMethod;
            set
            {
                // Assigning the same text again neither writes the preference nor raises a change.
                if (selectedInputMethod != value)
                {
                    selectedInputMethod = value;
                    // Maps the displayed localized name back to the enum value. If no value's
                    // localized name matches, FirstOrDefault yields default(InputMethod), the
                    // enum's zero value, and that is stored.
                    var inputMethod = Enum.GetValues(typeof(InputMethod)).Cast<InputMethod>().FirstOrDefault(i => i.GetLocalizedEnum() == value);
                    Preferences.Set(nameof(AppSettings.DefaultInputMethod), inputMethod.ToString());
                    OnPropertyChanged();
                }
            }
        }

        public string SelectedScannerSearchByFields
        {
            get => selectedScannerSearchByFields;
            // These four setters only change what is displayed; nothing is written to preferences
            // here.
            set { selectedScannerSearchByFields = value; OnPropertyChanged(); }
        }

        public string SelectedKeyboardSearchByFields
        {
            get => selectedKeyboardSearchByFields;
            set { selectedKeyboardSearchByFields = value; OnPropertyChanged(); }
        }

        public string FocusedFieldOnNewListItem
        {
            get => focusedFieldOnNewListItem;
            set { focusedFieldOnNewListItem = value; OnPropertyChanged(); }
        }

        public string FocusedTabOnListDetail
        {
            get => focusedTabOnListDetail;
            set { focusedTabOnListDetail = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// No value is cached: each get reads the preference again, so a change made elsewhere
        /// shows the next time the binding reads it.
        /// </summary>
        public bool DeleteListOnExport { get => PreferencesHelpers.GetDeleteListOnExport(); set => Set(nameof(AppSettings.DeleteListOnExport), value); }
        public bool SumQuantityOnExport { get => PreferencesHelpers.GetSumQuantityOnExport(); set => Set(nameof(AppSettings.SumQuantityOnExport), value); }
        public bool DeleteItemsOnImport { get => PreferencesHelpers.GetDeleteItemsOnImport(); set => Set(nameof(AppSettings.DeleteItemsOnImport), value); }
        public bool CloseListItemAddOnSave { get => PreferencesHelpers.GetCloseListItemAddOnSave(); set => Set(nameof(AppSettings.CloseListItemAddOnSave), value); }
        public bool ShowCameraFabOnListItemAdd { get => PreferencesHelpers.GetShowCameraFabOnListItemAdd(); set => Set(nameof(AppSettings.ShowCameraFabOnListItemAdd), value); }
        public bool SumExistingListItemQuantity { get => PreferencesHelpers.GetSumExistingListItemQuantity(); set => Set(nameof(AppSettings.SumExistingListItemQuantity), value); }
        /// <summary>
        /// Unlike their neighbours, these three store under literal keys rather than AppSettings
        /// names.
        /// </summary>
        public bool AddNewItemToItems { get => PreferencesHelpers.GetAutoSaveNewItemsToItems(); set => Set("autoSaveNewItemsToItems", value); }
        public bool AddNewItemToList { get => PreferencesHelpers.GetAutoSaveNewItemsToList(); set => Set("autoSaveNewItemsToList", value); }
        public bool ShowSaveItemOptions { get => PreferencesHelpers.GetAutoSaveNewItemsShowOptions(); set => Set("autoSaveNewItemsShowOptions", value); }
        public bool HandleGtin14Barcodes { get => PreferencesHelpers.GetHandleGtin14Barcodes(); set => Set(nameof(AppSettings.HandleGtin14Barcodes), value); }
        public bool TrimLeadingZeros { get => PreferencesHelpers.GetTrimLeadingZeros(); set => Set(nameof(AppSettings.TrimLeadingZeros), value); }
        public bool SearchItemsDirectlyOnDb { get => PreferencesHelpers.GetSearchItemsDirectlyOnDb(); set => Set(nameof(AppSettings.SearchItemsDirectlyOnDb), value); }
        public bool UseWildcardCharacterBarcode { get => PreferencesHelpers.GetUseWildcardCharacterBarcode(); set => Set(nameof(AppSettings.UseWildcardCharacterBarcode), value); }
        /// <summary>
        /// Besides storing the value, this applies it to the device display at once.
        /// </summary>
        public bool KeepScreenOn { get => PreferencesHelpers.GetKeepScreenOn(); set { Set(nameof(AppSettings.KeepScreenOn), value); Xamarin.Essentials.DeviceDisplay.KeepScreenOn = value; } }
        public bool RemoveGs1Separators { get => PreferencesHelpers.GetRemoveGs1Separators(); set => Set(nameof(AppSettings.RemoveGs1Separators), value); }

        public bool UseItemPredefinedQuantity
        {
            get => PreferencesHelpers.GetUseItemPredefinedQuantity();
            set
            {
                Set(nameof(AppSettings.UseItemPredefinedQuantity), value);
                // IsUseItemPredefinedQuantityOnlyGtinEnabled is derived from this value, so its
                // change is raised here; otherwise the dependent toggle's enabled state would not
                // refresh.
                OnPropertyChanged(nameof(IsUseItemPredefinedQuantityOnlyGtinEnabled));
            }
        }

        public bool UseItemPredefinedQuantityOnlyGtin { get => PreferencesHelpers.GetUseItemPredefinedQuantityOnlyGtin(); set => Set(nameof(AppSettings.UseItemPredefinedQuantityOnlyGtin), value); }
        public bool IsUseItemPredefinedQuantityOnlyGtinEnabled => UseItemPredefinedQuantity;

        public bool UseDataWedge
        {
            get => PreferencesHelpers.GetUseDataWedge();
            set
            {
                Set(nameof(AppSettings.UseDataWedge), value);
                // Same pattern: the suspend/resume toggle's enabled state follows UseDataWedge.
                OnPropertyChanged(nameof(IsUseSuspendResumeEnabled));
            }
        }

        public bool UseSuspendResumeForDataWedge { get => PreferencesHelpers.GetUseSuspendResumeForDataWedge(); set => Set(nameof(AppSettings.UseSuspendResumeForDataWedge), value); }
        public bool IsUseSuspendResumeEnabled => UseDataWedge;

        public int BarcodeEndTrimBy { get => PreferencesHelpers.GetBarcodeEndTrimBy(); set => Set(nameof(AppSettings.BarcodeEndTrimBy), value); }
        public int NumberOfResultsOnSearch { get => PreferencesHelpers.GetNumberOfResultsOnSearch(); set => Set(nameof(AppSettings.NumberOfResultsOnSearch), value); }
        public int PredefinedQuantity { get => PreferencesHelpers.GetPredefinedQuantity(); set => Set(nameof(AppSettings.PredefinedQuantity), value); }
        public string DeviceId { get => PreferencesHelpers.GetDeviceId(); set => Set(nameof(AppSettings.DeviceId), value); }
        public string EmailForSharing { get => PreferencesHelpers.GetEmailForSharing(); set => Set(nameof(AppSettings.EmailForSharing), value); }

        /// <summary>
        /// Reads the stored input method, search fields, focused field and tab again and shows
        /// their localized names.
        /// </summary>
        public async void LoadFieldNames()
        {
            // The stored value is compared with the enum's ToString name, not with its localized
            // name.
            var inputMethod = PreferencesHelpers.GetDefaultInputMethod();
            // Every entry shares this one key, so all input methods form a single radio group.
            var groupKey = new SfRadioGroupKey();
            InputMethods.Clear();
            foreach (InputMethod method in Enum.GetValues(typeof(InputMethod)))
                InputMethods.Add(new InputMethodDisplay { Name = method.GetLocalizedEnum(), GroupKey = groupKey, IsSelected = method.ToString() == inputMethod });
            // The backing field is assigned directly so the SelectedInputMethod setter does not
            // write the preference back while loading. If the stored value matches no method, the
            // result is null.
            selectedInputMethod = InputMethods.FirstOrDefault(i => i.IsSelected)?.Name;
            OnPropertyChanged(nameof(SelectedInputMethod));

            // Maps stored field keys to display names; custom fields are added below under
            // "Custom_{id}".
            var names = new Dictionary<string, string>
            {
                ["Quantity"] = AppResources.Quantity,
                ["Barcode"] = AppResources.Barcode,
                ["Name"] = AppResources.Name,
                ["Code"] = AppResources.Code,
                ["Price"] = AppResources.Price,
                ["Note"] = AppResources.Note
            };
            ServiceResponse response = await DependencyService.Get<ICustomFieldsService>().GetCustomFields();
            // If the call fails, custom keys fall through to NameOf and are shown as the raw key.
            if (response.ResponseType == ResponseType.Success)
                foreach (var customField in (List<CustomField>)response.ResponseObject)
                    names["Custom_" + customField.CustomFieldId] = customField.Name;
            // An unknown key is shown as it is stored; for example, "Custom_7" for a custom field
            // the service did not return.
            string NameOf(string field) => names.TryGetValue(field, out var name) ? name : field;

            // Empty entries are dropped, so an empty preference gives an empty list and an empty
            // summary text.
            var scannerFields = PreferencesHelpers.GetScannerSearchByFields().Split(',').Where(f => f != "").ToList();
            ScannerSearchByFields.Clear();
            foreach (var field in new[] { "Barcode", "Name", "Code" })
                ScannerSearchByFields.Add(new ScannerSearchByField { FieldName = field, Name = NameOf(field), IsSelected = scannerFields.Contains(field) });
            // For example, "Barcode,Custom_3" with custom field 3 named "Size" becomes the
            // localized Barcode name followed by ", Size".
            SelectedScannerSearchByFields = string.Join(", ", scannerFields.Select(NameOf));
            SelectedKeyboardSearchByFields = string.Join(", ", PreferencesHelpers.GetKeyboardSearchByFields().Split(',').Where(f => f != "").Select(NameOf));
            FocusedFieldOnNewListItem = NameOf(PreferencesHelpers.GetFocusedFieldOnNewListItem());
            // A stored text that parses as a ListDetailTab is shown by its localized name; a text
            // that does not parse is shown as stored.
            FocusedTabOnListDetail = Enum.TryParse(PreferencesHelpers.GetFocusedTabOnListDetail(), out ListDetailTab tab)
                ? new Dictionary<ListDetailTab, string> { [ListDetailTab.Single] = AppResources.SingleEntry, [ListDetailTab.Batch] = AppResources.BatchEntry, [ListDetailTab.Camera] = AppResources.CameraBatch }[tab]
                : PreferencesHelpers.GetFocusedTabOnListDetail();
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter called, so each
        /// notification names the right property without passing it.
        /// </summary>
        private void Set(string key, bool value, [CallerMemberName] string propertyName = null)
        {
            Preferences.Set(key, value);
            OnPropertyChanged(propertyName);
        }

        private void Set(string key, int value, [CallerMemberName] string propertyName = null)
        {
            Preferences.Set(key, value);
            OnPropertyChanged(propertyName);
        }

        private void Set(string key, string value, [CallerMemberName] string propertyName = null)
        {
            Preferences.Set(key, value);
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
