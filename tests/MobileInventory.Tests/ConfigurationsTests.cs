/*
 * Tests drive the app through a scripted Phone whose Execute returns the screen text after each
 * step. Each wizard test opens the configurations page with OnConfigurations, starts a
 * configuration with NewConfiguration, then goes through samples, field mappings and the name
 * prompt. It checks both the returned screen text and the stored rows that Saved reads back fresh
 * after each step. Database tests create uniquely named tables on the local servers through Query
 * and Server from IsolatedTest. The connection-string rules are checked directly, without the
 * phone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>The flyout's import/export configurations: the list, the wizard and the row menu.</summary>
    public class ConfigurationsTests : IsolatedTest
    {
        /// <summary>
        /// Blocks on the async service with .Result and casts ResponseObject to a list. Ordering by
        /// ConfigurationId puts the earliest saved at index 0 and the newest, such as an imported
        /// copy, at Last().
        /// </summary>
        private static List<Configuration> Saved() =>
            ((List<Configuration>)new SQLiteConfigurationsService().GetConfigurations().Result.ResponseObject).OrderBy(c => c.ConfigurationId).ToList();

        /// <summary>The configurations page, from the flyout.</summary>
        private static Phone OnConfigurations()
        {
            // Every walk begins by dismissing the skip button; the flyout entry is then chosen by
            // its visible text.
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Import export configurations");
            return phone;
        }

        /// <summary>Starts a new configuration of the type and provider and goes on to the provider's details.</summary>
        private static string NewConfiguration(Phone phone, string type, string provider)
        {
            phone.Execute("tap ADD NEW CONFIGURATION");
            phone.Execute("tap " + type);
            phone.Execute("tap Provider");
            phone.Execute("tap " + provider);
            // Returns the provider's details screen, which the callers here do not use.
            return phone.Execute("tap NEXT");
        }

        [Fact]
        public void A_csv_import_configuration_is_made_from_a_sample_then_copied_made_default_exported_imported_and_deleted() => Run(() =>
        {
            var phone = OnConfigurations();
            // A semicolon-separated sample with one header row and one data row; its header names
            // become the source columns offered for mapping.
            var sample = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "sample.csv");
            File.WriteAllText(sample, "code;title\n111;Milk\n");
            NewConfiguration(phone, "Import", "Csv");
            phone.Execute("file " + sample);
            Assert.Contains("loadedFilePath: sample.csv", phone.Execute("tap BROWSE"));
            // The sample's header names show as list[1] and list[2] of the column picker.
            Assert.Contains("list[1]: code | list[2]: title", phone.Execute("tap NEXT"));
            // Destination row 0 (Barcode) takes column code and row 1 (Name) takes title; every
            // other destination stays unmapped.
            phone.Execute("pickin destinationFieldsListView 0 code");
            phone.Execute("pickin destinationFieldsListView 1 title");
            phone.Execute("tap SAVE");
            // The answer to the name prompt saves the configuration, which then shows as the first
            // row.
            Assert.Contains("importExportConfigurationsCollectionView[0]: Shop", phone.Execute("answer Shop"));
            var shop = (ConfigurationCsv)Saved().Single().ConfigurationSpecific;
            // ConnectedFields runs parallel to Fields by index: Barcode←code, Name←title, and
            // Code, left unmapped, holds null.
            Assert.Equal(new[] { "code", "title", null }, shop.ConnectedFields.Take(3));
            Assert.Equal(new[] { "Barcode", "Name", "Code" }, shop.Fields.Take(3));
            Assert.True(Saved().Single().IsDefault);

            // Opens the only row's menu; confirming Copy adds a second row at index 1.
            phone.Execute("tap \uf142");
            phone.Execute("tap Copy");
            Assert.Contains("importExportConfigurationsCollectionView[1]", phone.Execute("answer Yes"));
            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Set as default");
            phone.Execute("answer Yes");
            // Ordered by id, the flags show that the default moved from the original to the copy,
            // so row 0 held the copy and only one configuration stays default.
            Assert.Equal(new[] { false, true }, Saved().Select(c => c.IsDefault));

            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Export action");
            // The file command sets the path that the next file pick returns, so the export writes
            // Shop.json there and the icon tap reads it back as a third row.
            phone.Execute("file " + Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Shop.json"));
            Assert.Contains("importExportConfigurationsCollectionView[2]", phone.Execute("tap \uF56F"));
            // The re-imported configuration, newest by id, keeps the original's column mapping
            // unchanged.
            Assert.Equal(shop.ConnectedFields, ((ConfigurationCsv)Saved().Last().ConfigurationSpecific).ConnectedFields);

            phone.Execute("tapin importExportConfigurationsCollectionView 0 \uf142");
            phone.Execute("tap Delete");
            phone.Execute("answer Yes");
            // Deleting row 0 after confirming leaves two of the three configurations.
            Assert.Equal(2, Saved().Count);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_postgresql_import_configuration_tests_its_connection_picks_a_table_and_imports_from_it() => Run(() =>
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so the name is a plain SQL
            // identifier and does not clash with earlier runs on the shared server.
            var table = "wizard_" + System.Guid.NewGuid().ToString("N");
            Query(ImportExportConfigurationProvider.PostgreSQL, $"CREATE TABLE {table} (code varchar(20), title varchar(50)); INSERT INTO {table} VALUES ('111', 'Milk'), ('222', 'Bread')");
            var phone = OnConfigurations();
            NewConfiguration(phone, "Import", "Postgre SQL");
            phone.Execute("type serverEntry 127.0.0.1:5432");
            phone.Execute("type databaseEntry stock");
            phone.Execute("type usernameEntry postgres");
            // The connection is tried once the password is typed; the server's refusal comes back
            // as an alert, which OK dismisses before the right password is entered.
            Assert.Contains("password authentication failed", phone.Execute("type passwordEntry wrong"));
            phone.Execute("answer OK");
            Assert.StartsWith("== ConfigurationSQLQueryPage", phone.Execute("type passwordEntry inventory"));
            phone.Execute("tap Table");
            // The table list has lines such as "tablesCollectionView[n]: …public.<table>"; the new
            // table is found by its schema-qualified suffix.
            var row = phone.Execute("tap selectTableEffectsView").Split('\n').First(l => l.EndsWith("public." + table));
            // Cuts out n between "tablesCollectionView[" and the first ']', so
            // "tablesCollectionView[3]: …" taps item 3.
            phone.Execute("tapitem tablesCollectionView " + row.Substring("tablesCollectionView[".Length, row.IndexOf(']') - "tablesCollectionView[".Length));
            Assert.Contains("list[1]: code | list[2]: title", phone.Execute("tap Next"));
            phone.Execute("pickin destinationFieldsListView 0 code");
            phone.Execute("pickin destinationFieldsListView 1 title");
            phone.Execute("tap SAVE");
            phone.Execute("answer Warehouse");
            // The chosen table is stored schema-qualified, as listed.
            Assert.Equal("public." + table, ((ConfigurationSQL)Saved().Single().ConfigurationSpecific).Table);

            phone.Execute("back");
            phone.Execute("flyout");
            // Leaves the wizard and opens the import page from the flyout, where the new
            // configuration is offered by name.
            Assert.Contains("Warehouse", phone.Execute("tap Import data"));
            phone.Execute("tap IMPORT");
            phone.Execute("answer Yes");
            var screen = phone.Execute("tap Items");
            // Items show as "name | barcode", so both rows arrived with title→Name and
            // code→Barcode.
            Assert.Contains("Milk | 111", screen);
            Assert.Contains("Bread | 222", screen);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_csv_export_configuration_writes_its_separator_and_line_ending_and_is_edited() => Run(() =>
        {
            var phone = OnConfigurations();
            NewConfiguration(phone, "Export", "Csv");
            // Chooses LF line endings and a comma separator before going on to the field list.
            phone.Execute("tap LF");
            phone.Execute("type separatorEntry ,");
            // The export field list offers the app's fields, with Item barcode at index 7.
            Assert.Contains("destinationFieldsListView[7]: Item barcode", phone.Execute("tap NEXT"));
            phone.Execute("tap SAVE");
            phone.Execute("answer Out");

            // Tapping the row opens it for editing; saving under the same name updates it, which
            // Single() below confirms.
            phone.Execute("tapitem importExportConfigurationsCollectionView 0");
            phone.Execute("toggle headersSwitch");
            phone.Execute("tap SAVE");
            phone.Execute("answer Out");
            Assert.False(((ConfigurationCsv)Saved().Single().ConfigurationSpecific).ExportWithHeaders);

            phone.Execute("back");
            NewListOnBatchTab(phone);
            phone.Execute("scan 4001");
            phone.Execute("tap OK");
            phone.Execute("back");
            ExportFirstList(phone);
            // Export file names start with the configuration name and an underscore; Single() also
            // checks that exactly one file was written.
            var text = File.ReadAllText(Directory.GetFiles(App.FilesDirectory, "Out_*.csv").Single());
            // With headers switched off, the file starts with the first record's list title rather
            // than a header line.
            Assert.StartsWith("Count A,", text);
            // The record's fields are joined by commas and end in a bare LF, matching the
            // separator and line-ending choices.
            Assert.EndsWith(",Phone,4001,4001,,pcs,0,,1,0,0\n", text);
            return Task.CompletedTask;
        });

        [Fact]
        public void A_json_export_configuration_keeps_its_url_and_fields_and_is_found_by_its_name() => Run(() =>
        {
            var phone = OnConfigurations();
            NewConfiguration(phone, "Export", "Json");
            phone.Execute("type urlEntry http://127.0.0.1:8080/stock");
            phone.Execute("tap NEXT");
            phone.Execute("tap SAVE");
            // Saving with the name Post shows it as the first row.
            Assert.Contains("importExportConfigurationsCollectionView[0]: Post", phone.Execute("answer Post"));
            var json = (ConfigurationJson)Saved().Single().ConfigurationSpecific;
            Assert.Equal("http://127.0.0.1:8080/stock", json.Url);
            // Index 7 of the stored Fields is Barcode, the field the wizard lists as Item barcode.
            Assert.Equal("Barcode", json.Fields[7]);

            phone.Execute("tap \uf002");
            // "csv" matches no row, while "pos" finds "Post", so the search runs on names and
            // ignores case.
            Assert.DoesNotContain("importExportConfigurationsCollectionView[0]", phone.Execute("type searchEntry csv"));
            Assert.Contains("importExportConfigurationsCollectionView[0]: Post", phone.Execute("type searchEntry pos"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_mariadb_export_configuration_creates_its_new_table_which_an_export_fills() => Run(() => NewTableIsFilled(ImportExportConfigurationProvider.MySQL));

        [Fact]
        public void A_postgresql_export_configuration_creates_its_new_table_which_an_export_fills() => Run(() => NewTableIsFilled(ImportExportConfigurationProvider.PostgreSQL));

        private static Task NewTableIsFilled(ImportExportConfigurationProvider provider)
        {
            // A fresh 32-hex-digit suffix keeps each run's table apart on the shared server.
            var table = "wizard_" + System.Guid.NewGuid().ToString("N");
            // Only the address and user are needed here; the table is named in the wizard instead.
            var server = Server(provider, null);
            var phone = OnConfigurations();
            NewConfiguration(phone, "Export", provider == ImportExportConfigurationProvider.MySQL ? "My SQL" : "Postgre SQL");
            phone.Execute("type serverEntry " + server.Server);
            phone.Execute("type databaseEntry stock");
            phone.Execute("type usernameEntry " + server.Username);
            phone.Execute("type passwordEntry inventory");
            phone.Execute("tap New table");
            phone.Execute("type newTableNameEntry " + table);
            // With New table the wizard proposes its own column names, with Itembarcode at index
            // 7.
            Assert.Contains("list[7]: Itembarcode", phone.Execute("tap Next"));
            phone.Execute("pickin destinationFieldsListView 7 Itembarcode");
            // Only destinations 7 and 12 are mapped; the other proposed columns are still created
            // but left empty.
            phone.Execute("pickin destinationFieldsListView 12 Itemquantity");
            phone.Execute("tap SAVE");
            phone.Execute("answer Maria");

            phone.Execute("back");
            NewListOnBatchTab(phone);
            phone.Execute("scan 4001");
            // The first scan raises a prompt; the switch stops it from returning, so the second
            // scan of 4001 needs no OK.
            phone.Execute("toggle doNotShowAgainSwitch");
            phone.Execute("tap OK");
            phone.Execute("scan 4001");
            phone.Execute("back");
            Assert.StartsWith("== ListsPage", ExportFirstList(phone));

            // The two scans of 4001 become one row with quantity 2.00. Itemname exists but is
            // NULL, which Query turns into the empty field after the last ';'.
            Assert.Equal(new[] { "4001;2.00;" }, Query(provider, $"SELECT Itembarcode, Itemquantity, Itemname FROM {table}"));
            return Task.CompletedTask;
        }

        [Fact]
        public void Connection_strings_put_the_port_where_each_provider_wants_it_and_a_custom_one_wins()
        {
            // Builds a SQL configuration whose server "db:1433" carries its port after a colon.
            string For(ImportExportConfigurationProvider provider, string custom = null) => Helpers.SqlConnectionHelpers.GetConnectionString(new Configuration
            {
                Provider = provider, ConfigurationSpecific = new ConfigurationSQL { Server = "db:1433", Database = "d", Username = "u", Password = "p", CustomConnectionString = custom }
            });
            // MSSQL gets host and port joined by a comma.
            Assert.StartsWith("Server=db,1433; Database=d;User Id=u;Password=p", For(ImportExportConfigurationProvider.MSSQL));
            // MySQL and PostgreSQL split the port out into a Port= key, differing only in the user
            // key's casing.
            Assert.StartsWith("Server=db; Port=1433; Database=d; User ID=u; Password=p", For(ImportExportConfigurationProvider.MySQL));
            Assert.StartsWith("Server=db; Port=1433; Database=d; User Id=u; Password=p", For(ImportExportConfigurationProvider.PostgreSQL));
            // A custom connection string is returned unchanged and wins over the built one.
            Assert.Equal("Host=x", For(ImportExportConfigurationProvider.PostgreSQL, "Host=x"));
            // A non-SQL provider has no connection string, so the result is null.
            Assert.Null(For(ImportExportConfigurationProvider.Csv));
        }

        [Fact]
        public void An_excel_sample_gives_its_header_row_as_the_fields_to_map() => Run(() =>
        {
            var sample = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "sample.xlsx");
            // Writes a one-sheet workbook with EAN in A1 and Article in B1; the engine is disposed
            // once the file is saved.
            using (var engine = new Syncfusion.XlsIO.ExcelEngine())
            {
                var workbook = engine.Excel.Workbooks.Create(1);
                workbook.Worksheets[0].Range[1, 1].Value = "EAN";
                workbook.Worksheets[0].Range[1, 2].Value = "Article";
                using var stream = File.Create(sample);
                workbook.SaveAs(stream);
            }
            var phone = OnConfigurations();
            NewConfiguration(phone, "Import", "Excel");
            phone.Execute("file " + sample);
            Assert.Contains("loadedFilePath: sample.xlsx", phone.Execute("tap BROWSE"));
            // The first row's cells become the source columns list[1] and list[2].
            Assert.Contains("list[1]: EAN | list[2]: Article", phone.Execute("tap NEXT"));
            phone.Execute("pickin destinationFieldsListView 0 EAN");
            phone.Execute("pickin destinationFieldsListView 1 Article");
            phone.Execute("tap SAVE");
            phone.Execute("answer Sheet");
            var excel = (ConfigurationExcel)Saved().Single().ConfigurationSpecific;
            Assert.Equal(new[] { "EAN", "Article" }, excel.ConnectedFields.Take(2));
            // The saved configuration treats the sample's first row as headers.
            Assert.True(excel.IsFirstRowHeaders);
            return Task.CompletedTask;
        });
    }
}
