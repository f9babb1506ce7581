/*
 * Builds the field-mapping list for an import, export or update configuration and saves it. The
 * constructor works out the mode from the configuration and picks the column names to offer: those
 * passed in, else those saved in the provider settings. It then starts LoadFields, which pairs
 * each app field from AppFields with its saved connection, read through the Mapping copy of the
 * settings. Each FieldConnectItem holds one key, its label and its chosen column. Saving checks
 * the required fields, prompts for a name and writes three parallel lists back into the
 * provider-specific settings. It then stores the configuration and sends the pages MessagingCenter
 * messages to close.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The last step of an import/export configuration: each of the app's fields is connected to
    /// a source column (import), a destination column (export) or a query parameter (update).
    /// Exports to files name their columns; the others pick among the columns read from the file
    /// or database. Saving asks for the configuration's name.
    /// </summary>
    public class ConfigurationMappingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Edited in place and stored by ExecuteSaveCommand; the constructor replaces null with a
        /// new Configuration, so this is never null.
        /// </summary>
        private readonly Configuration _configuration;
        /// <summary>
        /// Column names offered in each picker outside file exports; also written back as
        /// UploadedFields so that editing later can offer them again.
        /// </summary>
        private readonly List<string> _sourceFields;
        private bool exportWithHeaders = true;

        public ObservableCollection<FieldConnectItem> DestinationFields { get; } = new ObservableCollection<FieldConnectItem>();
        public bool IsEdit { get; }
        public bool IsExcelExport { get; }
        public string TipText { get; }
        public string NavigationLeftButtonText { get; }
        public Command NavigationLeftButtonCommand { get; }
        public Command SaveCommand { get; }
        public Command CancelCommand { get; }
        public Command EditExportMappingCommand { get; }

        /// <summary>
        /// This setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool ExportWithHeaders { get => exportWithHeaders; set { exportWithHeaders = value; OnPropertyChanged(); } }

        public ConfigurationMappingsViewModel(Configuration configuration, List<string> sourceFields)
        {
            _configuration = configuration ?? new Configuration();
            // A configuration with id 0 counts as new: the left button goes back instead of
            // restarting, and saving inserts instead of updating.
            IsEdit = _configuration.ConfigurationId != 0;
            // True for exports to Excel, CSV and JSON alike; in this mode each field names its own
            // output column instead of choosing one from _sourceFields.
            IsExcelExport = _configuration.Type == ImportExportConfigurationType.Export && IsFile(_configuration.Provider);
            // Import gets the source tip, Export the destination tip, and any other type, such as
            // Update, the query-parameter tip.
            TipText = _configuration.Type == ImportExportConfigurationType.Import ? AppResources.MapSourceFieldsItemTip
                : _configuration.Type == ImportExportConfigurationType.Export ? AppResources.MapDestinationFieldsListTip : AppResources.MapQueryParameters;
            NavigationLeftButtonText = IsEdit ? AppResources.Edit : AppResources.Previous;
            NavigationLeftButtonCommand = new Command(() =>
            {
                if (IsEdit)
                    MessagingCenter.Send(this, "RestartImportExportConfiguration", _configuration);
                else
                    MessagingCenter.Send(this, "NavigateBack");
            });
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            CancelCommand = new Command(() => MessagingCenter.Send(this, "CancelAddImportExportConfiguration"));
            EditExportMappingCommand = new Command<FieldConnectItem>(item => MessagingCenter.Send(this, "GoToEditExportMapping", item));
            // Must be set before LoadFields runs, since LoadFields reads it; falls back to the
            // UploadedFields saved in the settings, then to an empty list that leaves only the
            // unmapped option.
            _sourceFields = sourceFields ?? Payload(_configuration)?.UploadedFields ?? new List<string>();
            // For a new configuration this is always true; an edited one keeps its saved flag.
            // Providers other than Excel and CSV keep the initial value, true.
            if (_configuration.ConfigurationSpecific is ConfigurationExcel excel)
                ExportWithHeaders = excel.ExportWithHeaders || !IsEdit;
            else if (_configuration.ConfigurationSpecific is ConfigurationCsv csv)
                ExportWithHeaders = csv.ExportWithHeaders || !IsEdit;
            // Runs asynchronously, so DestinationFields fills after the custom fields are fetched
            // and may still be empty when the constructor returns.
            LoadFields();
        }

        private static bool IsFile(ImportExportConfigurationProvider provider) =>
            provider == ImportExportConfigurationProvider.Excel || provider == ImportExportConfigurationProvider.Csv || provider == ImportExportConfigurationProvider.Json;

        /// <summary>
        /// The mapping lists of a configuration's provider settings, whichever provider it is.
        /// </summary>
        private class Mapping
        {
            public List<string> Fields { get; set; }
            public List<string> FieldNames { get; set; }
            public List<string> ConnectedFields { get; set; }
            public List<string> UploadedFields { get; set; }
        }

        /// <summary>
        /// Round-trips the settings through JSON so the lists can be read whatever the concrete
        /// settings class is; lists that class lacks, such as UploadedFields on JSON settings, come
        /// back null.
        /// </summary>
        private static Mapping Payload(Configuration configuration) =>
            configuration.ConfigurationSpecific == null ? null : JsonConvert.DeserializeObject<Mapping>(JsonConvert.SerializeObject(configuration.ConfigurationSpecific));

        /// <summary>
        /// The fields an import fills (the item's) or an export and update write (the list's and
        /// its items', and an Excel export the item's picture), keyed as the import and export read them.
        /// </summary>
        public static async Task<List<(string Field, string Name)>> AppFields(ImportExportConfigurationType type, ImportExportConfigurationProvider provider)
        {
            // Item custom fields are appended to the list in every mode; a response whose object
            // is not a List of CustomField counts as none.
            var customFields = DependencyService.Get<ICustomFieldsService>();
            var itemCustomFields = (await customFields.GetCustomFields(CustomFieldFor.Item)).ResponseObject as List<CustomField> ?? new List<CustomField>();
            // Example: an item custom field with id 7 and name Colour becomes the pair (Custom_7,
            // Colour), placed after the ten built-in keys; a built-in key with no resource string
            // is shown as the key itself.
            if (type == ImportExportConfigurationType.Import)
                return new[] { "Barcode", "Name", "Code", "Price", "Stock", "MeasurementUnit", "Category", "Tags", "Note", "PredefinedQuantity" }
                    .Select(f => (f, AppResources.ResourceManager.GetString(f, AppResources.Culture) ?? f))
                    .Concat(itemCustomFields.Select(cf => ("Custom_" + cf.CustomFieldId, cf.Name))).ToList();
            var listCustomFields = (await customFields.GetCustomFields(CustomFieldFor.List)).ResponseObject as List<CustomField> ?? new List<CustomField>();
            // Label for an item column: the resource for the key, or else the key itself,
            // lower-cased and put into the ItemWithParameter format.
            string Item(string key) => string.Format(AppResources.ItemWithParameter, (AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key).ToLower());
            // This order becomes the order of rows: list fields, list custom fields, item fields,
            // the picture for Excel exports only, then item custom fields. ItemNote takes the Note
            // label.
            return new List<(string, string)> { ("Title", AppResources.Title), ("Date", AppResources.Date), ("User", AppResources.ListUser), ("Document", AppResources.Document), ("Note", AppResources.Note), ("DeviceId", AppResources.DeviceId) }
                .Concat(listCustomFields.Select(cf => ("ListCustom_" + cf.CustomFieldId, cf.Name)))
                .Concat(new[] { "Name", "Barcode", "Code", "MeasurementUnit", "Price", "ItemNote", "Quantity", "Stock", "PredefinedQuantity" }.Select(f => (f, Item(f == "ItemNote" ? "Note" : f))))
                .Concat(provider == ImportExportConfigurationProvider.Excel && type == ImportExportConfigurationType.Export ? new[] { ("Image", Item("Image")) } : new (string, string)[0])
                .Concat(itemCustomFields.Select(cf => ("Custom_" + cf.CustomFieldId, cf.Name))).ToList();
        }

        private async void LoadFields()
        {
            var saved = Payload(_configuration);
            foreach (var (field, name) in await AppFields(_configuration.Type, _configuration.Provider))
            {
                // Position of this key in the saved Fields; -1 when nothing was saved or the field
                // is new, such as a custom field added later.
                var index = saved?.Fields?.IndexOf(field) ?? -1;
                // ConnectedFields is parallel to Fields by index; a missing or shorter list gives
                // null, as does an entry saved as unmapped.
                var connected = index >= 0 && saved.ConnectedFields?.Count > index ? saved.ConnectedFields[index] : null;
                // A file export offers only unmapped or the field's own column name (the saved
                // name, else the label); every other mode offers unmapped plus every source
                // column.
                var options = IsExcelExport
                    ? new List<string> { AppResources.ConnectFields_Unmapped, connected ?? name }
                    : new[] { AppResources.ConnectFields_Unmapped }.Concat(_sourceFields).ToList();
                // Only fields absent from the saved mapping default to their label. Example in a
                // file export: with saved Fields [Barcode] and ConnectedFields [null], Barcode
                // stays unmapped, while Name, not saved, gets its label.
                if (connected == null && IsExcelExport && index < 0)
                    connected = name;
                // Field holds the label shown and FieldName the key that is saved; only Barcode
                // and Name of an import are required.
                DestinationFields.Add(new FieldConnectItem
                {
                    Field = name,
                    FieldName = field,
                    ConnectedField = connected ?? AppResources.ConnectFields_Unmapped,
                    DestinationOptions = options,
                    IsRequired = _configuration.Type == ImportExportConfigurationType.Import && (field == "Barcode" || field == "Name")
                });
            }
        }

        private async Task ExecuteSaveCommand()
        {
            // The unmapped option's text stands for null in the saved lists.
            string Connected(FieldConnectItem item) => item.ConnectedField == AppResources.ConnectFields_Unmapped ? null : item.ConnectedField;
            // Stops before the name prompt while any required import field is unmapped.
            if (DestinationFields.Any(f => f.IsRequired && Connected(f) == null))
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.MapRequiredFields);
                return;
            }
            // Prefilled with the current name; cancelling or entering a blank name returns without
            // saving and leaves the page open.
            var name = await DependencyService.Get<IDialogService>().DisplayPromptAsync(AppResources.Configuration, AppResources.Name, AppResources.OK, AppResources.Cancel, null, -1, null, _configuration.Name ?? "");
            if (string.IsNullOrWhiteSpace(name))
                return;
            _configuration.Name = name;
            // The three lists stay parallel by index: the key, label and connected column of the
            // same row.
            var fields = DestinationFields.Select(f => f.FieldName).ToList();
            var fieldNames = DestinationFields.Select(f => f.Field).ToList();
            var connectedFields = DestinationFields.Select(Connected).ToList();
            // Each settings class takes the lists it has: JSON gets no UploadedFields and no
            // header flag, SQL no header flag. Any other settings object, or none, gets nothing
            // written but is still stored.
            switch (_configuration.ConfigurationSpecific)
            {
                case ConfigurationExcel excel:
                    (excel.Fields, excel.FieldNames, excel.ConnectedFields, excel.UploadedFields, excel.ExportWithHeaders) = (fields, fieldNames, connectedFields, _sourceFields, ExportWithHeaders);
                    break;
                case ConfigurationCsv csv:
                    (csv.Fields, csv.FieldNames, csv.ConnectedFields, csv.UploadedFields, csv.ExportWithHeaders) = (fields, fieldNames, connectedFields, _sourceFields, ExportWithHeaders);
                    break;
                case ConfigurationJson json:
                    (json.Fields, json.FieldNames, json.ConnectedFields) = (fields, fieldNames, connectedFields);
                    break;
                case ConfigurationSQL sql:
                    (sql.Fields, sql.FieldNames, sql.ConnectedFields, sql.UploadedFields) = (fields, fieldNames, connectedFields, _sourceFields);
                    break;
            }
            var service = DependencyService.Get<IConfigurationsService>();
            if (IsEdit)
                await service.UpdateConfiguration(_configuration);
            else
            {
                // A new configuration becomes the default only when its type has no default yet.
                _configuration.IsDefault = (await service.GetDefaultConfiguration(_configuration.Type)).ResponseObject == null;
                await service.InsertConfiguration(_configuration);
            }
            // Both messages are sent after the store call returns, whatever its result.
            MessagingCenter.Send(this, "CleanUpOnClose");
            MessagingCenter.Send(this, "SaveImportExportConfiguration");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
