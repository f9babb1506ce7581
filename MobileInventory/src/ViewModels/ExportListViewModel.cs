/*
 * Export checks that a saved configuration is chosen and that no run is busy, then counts how many
 * of the chosen lists were exported before. It either sends that count as "ListAlreadyExported" or
 * calls ExportOrUpdate. ExportOrUpdate reloads the configuration and pairs its app fields with
 * target columns by index. It builds one string row per list item in Rows and hands the rows to
 * the Excel, CSV, JSON or SQL writer matching the configuration's runtime type. Each list is then
 * flagged exported, and marked deleted when the preference is on. Any exception clears the busy
 * state and is reported through "DisplayError".
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels.BaseViewModels;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Exports the chosen lists through an export or update configuration: to an Excel or CSV
    /// file that is shared, as JSON posted to a URL, or as rows written to an SQL table (or the
    /// configuration's update query run for each row). The lists are then marked exported, or
    /// deleted when the setting says so.
    /// </summary>
    public class ExportListViewModel : BaseViewModel
    {
        /// <summary>
        /// The lists to export, in the order their rows are written and their flags updated.
        /// </summary>
        private readonly List<int> _listIds;
        private ConfigurationDisplay selectedConfiguration;
        private bool isVisibleConfigurationLabel, isConfigurationRequiredVisible;

        /// <summary>
        /// Set true after a successful export; nothing in this class sets it back.
        /// </summary>
        public bool IsToastShowing { get; set; }
        public string ExportButtonText => AppResources.Export;
        public string ExportingText => AppResources.Exporting;
        public Command ExportCommand { get; }
        public Command BackButtonCommand { get; }

        public ConfigurationDisplay SelectedConfiguration { get => selectedConfiguration; set { selectedConfiguration = value; OnPropertyChanged(); } }
        public bool IsVisibleConfigurationLabel { get => isVisibleConfigurationLabel; set { isVisibleConfigurationLabel = value; OnPropertyChanged(); } }
        public bool IsConfigurationRequiredVisible { get => isConfigurationRequiredVisible; set { isConfigurationRequiredVisible = value; OnPropertyChanged(); } }

        public ExportListViewModel(List<int> listIds)
        {
            _listIds = listIds;
            ExportCommand = new Command(async () => await Export());
            BackButtonCommand = new Command(() => MessagingCenter.Send(this, "CleanUpOnExit"));
        }

        /// <summary>
        /// Without a default export configuration, a placeholder with no ConfigurationId is shown,
        /// so Export's check reports the configuration as required.
        /// </summary>
        public async void LoadDefaultConfiguration()
        {
            var configuration = (await DependencyService.Get<IConfigurationsService>().GetDefaultConfiguration(ImportExportConfigurationType.Export)).ResponseObject as Configuration;
            SelectedConfiguration = configuration != null ? ImportExportConfigurationsViewModel.Display(configuration)
                : new ConfigurationDisplay { Name = AppResources.SelectConfiguration, TextColor = Color.FromHex("9E9E9E") };
            IsVisibleConfigurationLabel = configuration != null;
        }

        private async Task Export()
        {
            // True both when nothing is chosen and when the placeholder is chosen, since neither
            // has a ConfigurationId.
            IsConfigurationRequiredVisible = SelectedConfiguration?.ConfigurationId == null;
            if (IsConfigurationRequiredVisible || IsBusy)
                return;
            IsBusy = IsViewLocked = true;
            // A response that is not an int counts as 0 and lets the export go ahead.
            var exported = (await DependencyService.Get<IListsService>().CountExportedLists(_listIds)).ResponseObject as int? ?? 0;
            if (exported > 0)
                MessagingCenter.Send(this, "ListAlreadyExported", exported);
            else
                ExportOrUpdate();
        }

        public async void ExportOrUpdate()
        {
            // Set again here because ExportOrUpdate is public and can be called without going
            // through Export.
            IsBusy = IsViewLocked = true;
            try
            {
                var configuration = (Configuration)(await DependencyService.Get<IConfigurationsService>().GetConfiguration(SelectedConfiguration.ConfigurationId.Value)).ResponseObject;
                // Serialising ConfigurationSpecific and reading it back as ConfigurationJson
                // exposes its Fields and ConnectedFields by property name, whatever its concrete
                // kind. Properties that ConfigurationJson lacks are dropped.
                var mapping = JsonConvert.DeserializeObject<ConfigurationJson>(JsonConvert.SerializeObject(configuration.ConfigurationSpecific));
                // Pairs Fields[i] with ConnectedFields[i] and drops any index whose connected
                // entry is null or missing. For example, Fields [Name, Barcode, Price] with
                // ConnectedFields [A, null] give only (Name, A). Field is a row key from Rows;
                // Column is the target name.
                var columns = Enumerable.Range(0, mapping.Fields?.Count ?? 0).Where(i => mapping.ConnectedFields?.Count > i && mapping.ConnectedFields[i] != null)
                    .Select(i => (Field: mapping.Fields[i], Column: mapping.ConnectedFields[i])).ToList();
                var rows = await Rows();
                // Chosen by the runtime type of ConfigurationSpecific. A kind matching no case
                // writes nothing, yet the lists below are still flagged exported.
                switch (configuration.ConfigurationSpecific)
                {
                    case ConfigurationExcel excel:
                        Share(configuration, "xlsx", WriteExcel(rows, columns, excel));
                        break;
                    case ConfigurationCsv csv:
                        Share(configuration, "csv", WriteCsv(rows, columns, csv));
                        break;
                    case ConfigurationJson json:
                        // An array with one object per row, keyed by column name; a field a row
                        // lacks becomes null. Two fields mapped to the same column make
                        // ToDictionary throw.
                        var body = JsonConvert.SerializeObject(rows.Select(r => columns.ToDictionary(c => c.Column, c => r.TryGetValue(c.Field, out var v) ? v : null)));
                        using (var client = new HttpClient())
                            (await client.PostAsync(json.Url, new StringContent(body, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                        break;
                    case ConfigurationSQL sql:
                        // The database writer is synchronous, so it runs on a pool thread instead
                        // of the UI thread.
                        await Task.Run(() => WriteDatabase(configuration, sql, rows, columns));
                        break;
                }
                var listsService = DependencyService.Get<IListsService>();
                foreach (var listId in _listIds)
                {
                    // The preference is read for each list. Lists whose delete status is changed
                    // are still fetched and flagged exported afterwards.
                    if (PreferencesHelpers.GetDeleteListOnExport())
                        await listsService.ChangeListDeleteStatus(listId, true);
                    var list = (List)(await listsService.GetList(listId)).ResponseObject;
                    list.IsExported = true;
                    await listsService.UpdateList(list);
                }
                IsBusy = IsViewLocked = false;
                IsToastShowing = true;
                DependencyService.Get<IToastService>()?.ShowToast(AppResources.ExportSuccess);
                MessagingCenter.Send(this, "ReloadLists");
                MessagingCenter.Send(this, "CleanUpOnExit");
            }
            catch (Exception ex)
            {
                IsBusy = IsViewLocked = false;
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        /// <summary>
        /// One row per list item of the chosen lists, keyed as ConfigurationMappingsViewModel.AppFields
        /// names the fields; with SumQuantityOnExport the rows of one list that share a barcode
        /// (or, without one, a name) become one row with their quantities summed.
        /// </summary>
        private async Task<List<Dictionary<string, string>>> Rows()
        {
            var listsService = DependencyService.Get<IListsService>();
            var customFieldsService = DependencyService.Get<ICustomFieldsService>();
            // Users and list types are fetched once for all lists. A response that is not a list
            // leaves them empty, and the User or Document cell of an unmatched list is null.
            var users = (await DependencyService.Get<IUserService>().GetUsers()).ResponseObject as List<User> ?? new List<User>();
            var types = (await DependencyService.Get<IListTypesService>().GetListTypes()).ResponseObject as List<ListType> ?? new List<ListType>();
            // Invariant culture keeps a decimal point regardless of device language, so 1.5
            // becomes "1.5" rather than "1,5". Typed parses it back with the same culture.
            string Text(object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            var rows = new List<Dictionary<string, string>>();
            foreach (var listId in _listIds)
            {
                var list = (List)(await listsService.GetList(listId)).ResponseObject;
                // Values shared by every row of this list; each item row starts as a copy of them.
                var header = new Dictionary<string, string>
                {
                    ["Title"] = list.Title, ["Date"] = list.Date.ToString("yyyy-MM-dd"), ["User"] = users.FirstOrDefault(u => u.UserId == list.UserId)?.Name,
                    ["Document"] = types.FirstOrDefault(t => t.ListTypeId == list.TypeId)?.Name, ["Note"] = list.Note, ["DeviceId"] = PreferencesHelpers.GetDeviceId()
                };
                foreach (var customField in (await customFieldsService.GetListCustomFields(listId)).ResponseObject as List<ListCustomField> ?? new List<ListCustomField>())
                    header["ListCustom_" + customField.CustomFieldId] = customField.Value;
                var items = (await listsService.GetListItemsFull(listId)).ResponseObject as List<ListItemFull> ?? new List<ListItemFull>();
                // Items with no barcode are grouped by "\0" plus their name, so a name never lands
                // in the same group as an equal barcode. Each group keeps its first item, with
                // Quantity overwritten by the group's sum: barcode 123 with quantities 2 and 3
                // gives one row of 5. The other fields of later items in the group are dropped.
                if (PreferencesHelpers.GetSumQuantityOnExport())
                    items = items.GroupBy(i => string.IsNullOrEmpty(i.Barcode) ? "\0" + i.Name : i.Barcode).Select(g => { var first = g.First(); first.Quantity = g.Sum(i => i.Quantity); return first; }).ToList();
                foreach (var item in items)
                    rows.Add(new Dictionary<string, string>(header)
                    {
                        ["Name"] = item.Name, ["Barcode"] = item.Barcode, ["Code"] = item.Code, ["MeasurementUnit"] = item.MeasurementUnit, ["Price"] = Text(item.Price),
                        ["ItemNote"] = item.Note, ["Quantity"] = Text(item.Quantity), ["Stock"] = Text(item.Stock), ["PredefinedQuantity"] = Text(item.PredefinedQuantity), ["Image"] = item.ImagePath
                    });
            }
            return rows;
        }

        /// <summary>
        /// The rows as a sheet: numbers as numbers, the rest as text, and each item's picture in its
        /// column at the configuration's size.
        /// </summary>
        private static byte[] WriteExcel(List<Dictionary<string, string>> rows, List<(string Field, string Column)> columns, ConfigurationExcel excel)
        {
            var withHeaders = excel.ExportWithHeaders;
            using (var engine = new ExcelEngine())
            {
                engine.Excel.DefaultVersion = ExcelVersion.Xlsx;
                var workbook = engine.Excel.Workbooks.Create(1);
                var sheet = workbook.Worksheets[0];
                // Sheet rows and columns are 1-based, so column c goes to sheet column c + 1. Data
                // starts on row 2 when row 1 holds the column names.
                var firstRow = withHeaders ? 2 : 1;
                for (var c = 0; c < columns.Count; c++)
                {
                    if (withHeaders)
                        sheet.Range[1, c + 1].Text = columns[c].Column;
                    for (var r = 0; r < rows.Count; r++)
                    {
                        var value = rows[r].TryGetValue(columns[c].Field, out var text) ? text : null;
                        // Image cells hold a file path. A missing file, or a null path (for which
                        // File.Exists returns false), leaves the cell empty.
                        if (columns[c].Field == "Image")
                        {
                            if (File.Exists(value))
                                using (var stream = File.OpenRead(value))
                                {
                                    var picture = sheet.Pictures.AddPicture(firstRow + r, c + 1, stream);
                                    // A width or height of 0 or less keeps the picture's own size
                                    // on that side.
                                    if (excel.ImageWidth > 0)
                                        picture.Width = (int)excel.ImageWidth;
                                    if (excel.ImageHeight > 0)
                                        picture.Height = (int)excel.ImageHeight;
                                }
                        }
                        else if (Typed(columns[c].Field, value) is decimal number)
                            sheet.Range[firstRow + r, c + 1].Number = (double)number;
                        else
                            sheet.Range[firstRow + r, c + 1].Text = value;
                    }
                }
                using (var stream = new MemoryStream())
                {
                    // Saved to memory and copied out before the engine is disposed at the end of
                    // the using block.
                    workbook.SaveAs(stream);
                    return stream.ToArray();
                }
            }
        }

        private static byte[] WriteCsv(List<Dictionary<string, string>> rows, List<(string Field, string Column)> columns, ConfigurationCsv csv)
        {
            // An empty or null separator falls back to a comma.
            var separator = string.IsNullOrEmpty(csv.Separator) ? "," : csv.Separator;
            // Null becomes an empty cell. A value containing the separator, a quote or a line feed
            // is wrapped in quotes with inner quotes doubled: a"b becomes "a""b".
            string Quote(string value) => value == null ? "" : value.Contains(separator) || value.Contains("\"") || value.Contains("\n") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
            var lines = rows.Select(r => string.Join(separator, columns.Select(c => Quote(r.TryGetValue(c.Field, out var v) ? v : null))));
            if (csv.ExportWithHeaders)
                lines = new[] { string.Join(separator, columns.Select(c => Quote(c.Column))) }.Concat(lines);
            // The record delimiter, CRLF by default, also ends the last record, so the file ends
            // with a delimiter.
            return Encoding.UTF8.GetBytes(string.Join(csv.RecordDelimiter ?? "\r\n", lines) + (csv.RecordDelimiter ?? "\r\n"));
        }

        private static void Share(Configuration configuration, string extension, byte[] content)
        {
            // Creates the directory on every share and stores the returned path in
            // App.FilesDirectory.
            App.FilesDirectory = DependencyService.Get<ICreateDirectory>().CreateDirectory(AppResources.MobileInventoryPath);
            // The file name is the configuration name, an underscore, and a local timestamp in
            // yyyyMMdd_HHmmss form, followed by the extension.
            var path = Path.Combine(App.FilesDirectory, configuration.Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "." + extension);
            File.WriteAllBytes(path, content);
            DependencyService.Get<IShareService>().ShareFiles(new List<string> { path }, configuration.Name, PreferencesHelpers.GetEmailForSharing());
        }

        /// <summary>
        /// A field's value as the database column takes it: the list's date as a date, quantities
        /// and prices as numbers, the rest as text.
        /// </summary>
        private static object Typed(string field, string value)
        {
            // Null maps to DBNull.Value so the database receives NULL. WriteExcel also calls
            // Typed, and there DBNull falls through to the text branch.
            if (value == null)
                return DBNull.Value;
            // Parses the yyyy-MM-dd text that Rows wrote.
            if (field == "Date")
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (new[] { "Price", "Quantity", "Stock", "PredefinedQuantity" }.Contains(field))
                return decimal.Parse(value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// Inserts each row into the configuration's table, or, for an update configuration, runs
        /// its query once a row with its mapped parameters (@Barcode, @Quantity, … when none are mapped).
        /// </summary>
        private static void WriteDatabase(Configuration configuration, ConfigurationSQL sql, List<Dictionary<string, string>> rows, List<(string Field, string Column)> columns)
        {
            var connectionString = SqlConnectionHelpers.GetConnectionString(configuration);
            // MSSQL and MySQL get their own connection types; any other provider value uses
            // Npgsql.
            using (DbConnection connection = configuration.Provider == ImportExportConfigurationProvider.MSSQL ? new System.Data.SqlClient.SqlConnection(connectionString)
                : configuration.Provider == ImportExportConfigurationProvider.MySQL ? (DbConnection)new MySqlConnector.MySqlConnection(connectionString) : new Npgsql.NpgsqlConnection(connectionString))
            {
                // One open connection serves all rows, with a new command for each row and no
                // transaction, so rows written before a failure remain.
                connection.Open();
                foreach (var row in rows)
                    using (var command = connection.CreateCommand())
                    {
                        // A timeout of 0 becomes 30 seconds.
                        command.CommandTimeout = sql.CommandTimeout != 0 ? sql.CommandTimeout : 30;
                        // An update binds each query parameter mapped to a field (@code ← Barcode), or, with none mapped, each field as @ and its name.
                        var parameters = configuration.Type != ImportExportConfigurationType.Update || columns.Count > 0 ? columns : row.Keys.Select(k => (Field: k, Column: "@" + k)).ToList();
                        // For inserts, the table and column names go into the command text and the
                        // values into numbered parameters in column order. For example, [(Name,
                        // Title), (Price, Cost)] with table T gives INSERT INTO T (Title, Cost)
                        // VALUES (@p0, @p1).
                        command.CommandText = configuration.Type == ImportExportConfigurationType.Update ? sql.Query
                            : $"INSERT INTO {sql.Table} ({string.Join(", ", columns.Select(c => c.Column))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
                        for (var i = 0; i < parameters.Count; i++)
                        {
                            var parameter = command.CreateParameter();
                            // Update parameters are named with the mapped column text, so a
                            // mapping has to hold the name exactly as the query writes it, @
                            // included.
                            parameter.ParameterName = configuration.Type == ImportExportConfigurationType.Update ? parameters[i].Column : "@p" + i;
                            parameter.Value = Typed(parameters[i].Field, row.TryGetValue(parameters[i].Field, out var value) ? value : null);
                            command.Parameters.Add(parameter);
                        }
                        // An update query without any "@" is not executed; inserts always run.
                        if (configuration.Type != ImportExportConfigurationType.Update || command.CommandText.Contains("@"))
                            command.ExecuteNonQuery();
                    }
            }
        }
    }
}
