/*
 * Imports rows into the current storage using a saved configuration. ImportCommand checks that a
 * configuration is chosen and that a file is loaded for Excel or CSV, then sends "ImportAlert".
 * Import reads the rows, either from LoadedExcel or, on a worker thread, from the database. It
 * then turns each row into an item through the configuration's parallel field lists, saves the
 * item, and saves its custom fields. Results go out as MessagingCenter messages, and IsBusy and
 * IsViewLocked hold the view locked during the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels.BaseViewModels;
using Syncfusion.XlsIO;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Imports items into the current storage through an import configuration: from an Excel or
    /// CSV file, or from an SQL database. Each row becomes an item, or updates the storage's item
    /// with its barcode; categories and tags it names are made when missing. With a limited
    /// licence the storage holds at most App.ItemsLimit items.
    /// </summary>
    public class ImportDataViewModel : BaseViewModel
    {
        private ConfigurationDisplay selectedConfiguration;
        /// <summary>
        /// These flags are set only through SelectedConfiguration's setter, and ImportCommand reads
        /// them to decide what to do next.
        /// </summary>
        private bool isVisibleConfigurationLabel, isConfigurationRequiredVisible, isExcelImport;

        /// <summary>
        /// The raw bytes that ReadFile opens; for Excel and CSV providers, ImportCommand will not
        /// continue while this is null.
        /// </summary>
        public byte[] LoadedExcel { get; set; }
        public string LoadedExcelPath { get; set; }
        public string ImportingText => AppResources.Importing;
        public Command ImportCommand { get; }
        public Command BackButtonCommand { get; }

        public bool IsVisibleConfigurationLabel { get => isVisibleConfigurationLabel; set { isVisibleConfigurationLabel = value; OnPropertyChanged(); } }
        public bool IsConfigurationRequiredVisible { get => isConfigurationRequiredVisible; set { isConfigurationRequiredVisible = value; OnPropertyChanged(); } }
        public bool IsExcelImport { get => isExcelImport; set { isExcelImport = value; OnPropertyChanged(); } }

        public ConfigurationDisplay SelectedConfiguration
        {
            get => selectedConfiguration;
            set
            {
                selectedConfiguration = value;
                OnPropertyChanged();
                // A configuration without an id, like the constructor's placeholder, counts as
                // nothing chosen.
                IsVisibleConfigurationLabel = value?.ConfigurationId != null;
                // The && stops before value is dereferenced when value is null.
                IsExcelImport = IsVisibleConfigurationLabel && (value.Provider == ImportExportConfigurationProvider.Excel || value.Provider == ImportExportConfigurationProvider.Csv);
                // Any new choice hides the "configuration required" warning until the next import
                // attempt.
                IsConfigurationRequiredVisible = false;
            }
        }

        public ImportDataViewModel()
        {
            ImportCommand = new Command(() =>
            {
                if (!IsVisibleConfigurationLabel)
                    IsConfigurationRequiredVisible = true;
                else if (IsExcelImport && LoadedExcel == null)
                    MessagingCenter.Send(this, "DisplayError", AppResources.NoFile);
                else
                    MessagingCenter.Send(this, "ImportAlert");
            });
            BackButtonCommand = new Command(() => MessagingCenter.Send(this, "CleanUpOnExit"));
            // The placeholder has a null ConfigurationId, so IsVisibleConfigurationLabel starts
            // false and the grey text acts as a prompt.
            SelectedConfiguration = new ConfigurationDisplay { Name = AppResources.SelectConfiguration, TextColor = Color.FromHex("9E9E9E") };
        }

        public async void LoadDefaultConfiguration()
        {
            var response = await DependencyService.Get<IConfigurationsService>().GetDefaultConfiguration(ImportExportConfigurationType.Import);
            // Any other response leaves the current choice in place.
            if (response.ResponseObject is Configuration configuration)
                SelectedConfiguration = ImportExportConfigurationsViewModel.Display(configuration);
        }

        public async void Import()
        {
            IsBusy = true;
            IsViewLocked = true;
            try
            {
                // This needs a non-null ConfigurationId; if it is null, Value throws and the catch
                // reports the failure.
                var configuration = (Configuration)(await DependencyService.Get<IConfigurationsService>().GetConfiguration(SelectedConfiguration.ConfigurationId.Value)).ResponseObject;
                // The provider-specific settings are round-tripped through JSON so that Excel, CSV
                // or SQL settings all read as MappingFields; properties a type lacks keep their
                // defaults.
                var mapping = Newtonsoft.Json.JsonConvert.DeserializeObject<MappingFields>(Newtonsoft.Json.JsonConvert.SerializeObject(configuration.ConfigurationSpecific));
                var rows = configuration.Provider == ImportExportConfigurationProvider.Excel || configuration.Provider == ImportExportConfigurationProvider.Csv
                    ? ReadFile(configuration)
                    : await Task.Run(() => ReadDatabase(configuration));
                var items = DependencyService.Get<IItemsService>();
                var storageId = PreferencesHelpers.GetCurrentStorage();
                // The deletion finishes before the count below is read.
                if (PreferencesHelpers.GetDeleteItemsOnImport())
                    await items.DeleteAllItemsInStorage(storageId);
                // The count grows only after a successful insert, so updating an existing item
                // never uses up the limit.
                var count = (int)(await items.GetItemsCount()).ResponseObject;
                foreach (var row in rows)
                {
                    // Looks up a field through the column at the same index in ConnectedFields and
                    // trims the value. It returns null when the field is unmapped, its column is
                    // null, or the row lacks that column. For example, Fields ["Name","Barcode"]
                    // with ConnectedFields ["B","A"] reads Name from column B.
                    string Value(string field)
                    {
                        var index = mapping.Fields.IndexOf(field);
                        return index >= 0 && mapping.ConnectedFields[index] != null && row.TryGetValue(mapping.ConnectedFields[index], out var value) ? value?.Trim() : null;
                    }
                    if (string.IsNullOrEmpty(Value("Name")) && string.IsNullOrEmpty(Value("Barcode")))
                        continue;
                    // A row with a barcode updates the item found by that barcode; a row without
                    // one always creates a new item.
                    var item = string.IsNullOrEmpty(Value("Barcode")) ? null : (await items.GetItem(Value("Barcode"))).ResponseObject as Item;
                    if (item == null)
                    {
                        // Only new items are refused. The break ends the whole import, and the
                        // success toast and messages below still follow. With a limit of 100 and a
                        // count of 99, one more new item is inserted and the next new one stops
                        // the run.
                        if (App.IsLimited && count >= App.ItemsLimit)
                        {
                            MessagingCenter.Send(this, "ImportItemsLimitReached");
                            break;
                        }
                        item = new Item { StorageId = storageId };
                    }
                    await Fill(item, Value);
                    // An item that has not been inserted yet still has ItemId 0.
                    var isNew = item.ItemId == 0;
                    var saved = isNew ? await items.InsertItem(item) : await items.UpdateItem(item);
                    if (saved.ResponseType == ResponseType.Success && isNew)
                        count++;
                    // Custom keys are "Custom_" plus an id, and Substring(7) drops that
                    // seven-character prefix, so "Custom_12" gives 12.
                    foreach (var field in mapping.Fields.Where(f => f.StartsWith("Custom_")))
                        await SaveCustomField(item.ItemId, int.Parse(field.Substring(7)), Value(field));
                }
                DependencyService.Get<IToastService>()?.ShowToast(AppResources.ImportSuccess);
                MessagingCenter.Send(this, "ReloadItemsAfterImport");
                MessagingCenter.Send(this, "CloseImportOnSuccess");
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.ImportFail + Environment.NewLine + ex.Message);
            }
            finally
            {
                IsBusy = false;
                IsViewLocked = false;
            }
        }

        /// <summary>
        /// The mapping lists of a configuration's provider settings.
        /// </summary>
        private class MappingFields
        {
            /// <summary>
            /// Fields[i] is an item field and ConnectedFields[i] is the source column that feeds
            /// it, so both lists must keep the same order.
            /// </summary>
            public List<string> Fields { get; set; } = new List<string>();
            public List<string> ConnectedFields { get; set; } = new List<string>();
            public bool IsFirstRowHeaders { get; set; }
            public string Separator { get; set; }
            public string Query { get; set; }
            public string Table { get; set; }
        }

        /// <summary>
        /// Commas become dots before the invariant parse, so "12,5" reads as 12.5; text that does
        /// not parse gives 0.
        /// </summary>
        private static decimal Number(string text) =>
            decimal.TryParse(text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? number : 0;

        private static async Task Fill(Item item, Func<string, string> value)
        {
            // A null keeps the current value, but an empty cell is an empty string and overwrites
            // it. Name falls back to the existing name, then to the barcode.
            item.Barcode = value("Barcode") ?? item.Barcode;
            item.Name = value("Name") ?? item.Name ?? item.Barcode;
            item.Code = value("Code") ?? item.Code;
            item.Note = value("Note") ?? item.Note;
            item.MeasurementUnit = value("MeasurementUnit") ?? item.MeasurementUnit;
            // Number fields change only when a value is present; an empty string parses to 0.
            if (value("Price") != null)
                item.Price = Number(value("Price"));
            if (value("Stock") != null)
                item.Stock = Number(value("Stock"));
            if (value("PredefinedQuantity") != null)
                item.PredefinedQuantity = Number(value("PredefinedQuantity"));
            if (!string.IsNullOrEmpty(value("Category")))
            {
                var categories = DependencyService.Get<ICategoriesService>();
                // Categories are matched by name; a missing one is inserted first and its
                // CategoryId is then read from the new object.
                if (!((await categories.GetCategory(value("Category"))).ResponseObject is Category category))
                {
                    category = new Category { Name = value("Category") };
                    await categories.InsertCategory(category);
                }
                item.CategoryId = category.CategoryId;
            }
            if (!string.IsNullOrEmpty(value("Tags")))
            {
                var tags = DependencyService.Get<ITagsService>();
                // " a, ,b" splits to "a", "", "b", and the empty name is dropped, so any missing
                // tags are created and "a,b" is stored.
                var names = value("Tags").Split(',').Select(t => t.Trim()).Where(t => t != "").ToList();
                foreach (var name in names)
                    if ((await tags.GetTag(name)).ResponseObject == null)
                        await tags.InsertTag(new Tag { Name = name });
                item.Tags = string.Join(",", names);
            }
        }

        private static async Task SaveCustomField(int itemId, int customFieldId, string value)
        {
            var customFields = DependencyService.Get<ICustomFieldsService>();
            // An existing entry is updated even to null, but only non-null values are inserted, so
            // an unmapped custom field creates no entry.
            if ((await customFields.GetItemCustomField(itemId, customFieldId)).ResponseObject is ItemCustomField existing)
            {
                existing.Value = value;
                await customFields.UpdateItemCustomField(existing);
            }
            else if (value != null)
                await customFields.InsertItemCustomField(new ItemCustomField { ItemId = itemId, CustomFieldId = customFieldId, Value = value });
        }

        /// <summary>
        /// The loaded file's rows, each keyed by its column's header (or letter, without headers).
        /// </summary>
        private List<Dictionary<string, string>> ReadFile(Configuration configuration)
        {
            var excel = configuration.ConfigurationSpecific as ConfigurationExcel;
            var csv = configuration.ConfigurationSpecific as ConfigurationCsv;
            // When the settings are neither Excel nor CSV, the first row is taken as headers.
            var withHeaders = excel?.IsFirstRowHeaders ?? csv?.IsFirstRowHeaders ?? true;
            using (var engine = new ExcelEngine())
            {
                engine.Excel.DefaultVersion = ExcelVersion.Xlsx;
                if (csv != null)
                    engine.Excel.CSVSeparator = string.IsNullOrEmpty(csv.Separator) ? "," : csv.Separator;
                // Only the first worksheet is read.
                var sheet = engine.Excel.Workbooks.Open(new MemoryStream(LoadedExcel)).Worksheets.First();
                // Keys are the texts in row 1, or letters by position, so three used columns
                // without headers give A, B and C.
                var columns = Enumerable.Range(1, sheet.UsedRange.LastColumn)
                    .Select(column => withHeaders ? sheet.Range[1, column].Value : ((char)('A' + column - 1)).ToString()).ToList();
                // Data starts at row 2 with headers or row 1 without, so LastRow 10 with headers
                // gives rows 2 to 10. When headers repeat, the first such column's value is kept.
                return Enumerable.Range(withHeaders ? 2 : 1, Math.Max(0, sheet.UsedRange.LastRow - (withHeaders ? 1 : 0)))
                    .Select(row => columns.Select((name, index) => (name, value: sheet.Range[row, index + 1].Value)).GroupBy(c => c.name).ToDictionary(g => g.Key, g => g.First().value))
                    .ToList();
            }
        }

        /// <summary>
        /// The rows of the configuration's query (or table), each keyed by its column's name.
        /// </summary>
        private static List<Dictionary<string, string>> ReadDatabase(Configuration configuration)
        {
            // This cast holds only because Import calls this method for providers other than Excel
            // and CSV.
            var sql = (ConfigurationSQL)configuration.ConfigurationSpecific;
            var connectionString = SqlConnectionHelpers.GetConnectionString(configuration);
            // MSSQL and MySQL get their own connection types, and every other provider gets a
            // PostgreSQL connection.
            using (DbConnection connection = configuration.Provider == ImportExportConfigurationProvider.MSSQL ? new System.Data.SqlClient.SqlConnection(connectionString)
                : configuration.Provider == ImportExportConfigurationProvider.MySQL ? (DbConnection)new MySqlConnector.MySqlConnection(connectionString) : new Npgsql.NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // A table name takes precedence; without one, the configured query runs as
                    // written.
                    command.CommandText = !string.IsNullOrEmpty(sql.Table) ? $"SELECT * FROM {sql.Table}" : sql.Query;
                    // A zero timeout falls back to 30 seconds.
                    command.CommandTimeout = sql.CommandTimeout != 0 ? sql.CommandTimeout : 30;
                    using (var reader = command.ExecuteReader())
                    {
                        var rows = new List<Dictionary<string, string>>();
                        while (reader.Read())
                            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(i => reader.GetName(i), i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)));
                        return rows;
                    }
                }
            }
        }
    }
}
