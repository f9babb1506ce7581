/*
 * Checks the Import data path end to end. Each test stores an import configuration through
 * SQLiteConfigurationsService and prepares a source: a CSV or Excel file in the app data folder,
 * or a table on a PostgreSQL or MariaDB server through the Query and Server helpers. It then
 * drives the app with Phone commands and reads the result back through the SQLite services. In a
 * configuration, Fields names the app's fields and ConnectedFields names, at the same positions,
 * the source columns they come from. A file reaches the app through the file command before
 * BROWSE, and FilePicker.PickAsync then returns it.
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
    /// <summary>The flyout's Import data with a file and the default import configuration.</summary>
    public class ImportTests : IsolatedTest
    {
        [Fact]
        public void Items_are_imported_from_a_csv_file_through_the_mapping() => Run(async () =>
        {
            var phone = Phone.Start();
            // IsFirstRowHeaders makes columns match by header, so code, title and group are found
            // even though the file orders them title;code;group.
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "In", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true,
                ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Barcode", "Name", "Category" }, ConnectedFields = new List<string> { "code", "title", "group" }, Separator = ";", IsFirstRowHeaders = true }
            });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.csv");
            // Two rows under the header: Milk is barcode 111 in Dairy, and Bread is 222 in Bakery.
            File.WriteAllText(file, "title;code;group\nMilk;111;Dairy\nBread;222;Bakery\n");
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            // The Import data page names the default configuration In.
            Assert.Contains("In", phone.Execute("tap Import data"));
            phone.Execute("file " + file);
            Assert.Contains("stock.csv", phone.Execute("tap BROWSE"));
            Assert.Contains("[alert] Import", phone.Execute("tap IMPORT"));
            // A closing alert may or may not follow the import, so it is answered only when shown.
            var screen = phone.Execute("answer Yes");
            if (screen.Contains("[alert]"))
                phone.Execute("answer OK");

            screen = phone.Execute("tap Items");
            Assert.Contains("Milk | 111", screen);
            Assert.Contains("Bread | 222", screen);
            var categories = (List<Category>)(await new SQLiteCategoriesService().GetCategories()).ResponseObject;
            // The group column becomes categories; the names are sorted, so the order in which
            // they were created does not matter.
            Assert.Equal(new[] { "Bakery", "Dairy" }, categories.ConvertAll(c => c.Name).ToArray().OrderBy(n => n));
        });
    
        private static async Task ItemsAreImportedFromATable(ImportExportConfigurationProvider provider)
        {
            // The N format gives 32 hex digits without hyphens, so the name is a plain SQL
            // identifier and no two runs share a table.
            var table = "goods_" + System.Guid.NewGuid().ToString("N");
            var server = Server(provider, table);
            // price is a numeric column but stock is text, so both a number and the string 2.5 are
            // read.
            Query(provider, $"CREATE TABLE {table} (code varchar(20), title varchar(50), price decimal(10,2), stock varchar(20)); INSERT INTO {table} VALUES ('111', 'Milk', 1.25, '2.5'), ('222', 'Bread', 2.50, '1')");
            var phone = Phone.Start();
            server.Fields = new List<string> { "Barcode", "Name", "Price", "Stock" };
            server.ConnectedFields = new List<string> { "code", "title", "price", "stock" };
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Warehouse", Type = ImportExportConfigurationType.Import, Provider = provider, IsDefault = true, ConfigurationSpecific = server });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            Assert.Contains("Warehouse", phone.Execute("tap Import data"));
            Assert.Contains("[alert] Import", phone.Execute("tap IMPORT"));
            if (phone.Execute("answer Yes").Contains("[alert]"))
                phone.Execute("answer OK");

            var screen = phone.Execute("tap Items");
            Assert.Contains("Milk | 111", screen);
            Assert.Contains("Bread | 222", screen);

            // On a phone whose culture writes 1,25, the numbers read from the database keep their value.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            phone.Execute("flyout");
            phone.Execute("tap Import data");
            phone.Execute("tap IMPORT");
            if (phone.Execute("answer Yes").Contains("[alert]"))
                phone.Execute("answer OK");
            // The second import overwrites item 111, which is fetched here by its barcode.
            var milk = (Item)(await new SQLiteItemsService().GetItem("111")).ResponseObject;
            Assert.Equal((1.25m, 2.5m), (milk.Price, milk.Stock));
        }

        [Fact]
        public void Items_are_imported_from_a_postgresql_table() => Run(() => ItemsAreImportedFromATable(ImportExportConfigurationProvider.PostgreSQL));

        /// <summary>
        /// The MariaDB table is reached through the MySQL provider.
        /// </summary>
        [Fact]
        public void Items_are_imported_from_a_mariadb_table() => Run(() => ItemsAreImportedFromATable(ImportExportConfigurationProvider.MySQL));

        [Fact]
        public void Counting_searches_the_items_directly_in_the_default_postgresql_table() => Run(async () =>
        {
            var table = "goods_" + System.Guid.NewGuid().ToString("N");
            // Here price is text, and 1 and 2.50 are stored exactly as written.
            Query(ImportExportConfigurationProvider.PostgreSQL, $"CREATE TABLE {table} (code varchar(20), title varchar(50), price varchar(20)); INSERT INTO {table} VALUES ('111', 'Milk', '1'), ('222', 'Bread', '2.50')");
            // The table name carries the public schema, so a schema-qualified name has to work for
            // the direct search.
            var server = Server(ImportExportConfigurationProvider.PostgreSQL, "public." + table);
            server.Fields = new List<string> { "Barcode", "Name", "Code", "Price" };
            // The null connects Code to no column, so Code stays unset while the other three
            // fields read code, title and price.
            server.ConnectedFields = new List<string> { "code", "title", null, "price" };
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Warehouse", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.PostgreSQL, IsDefault = true, ConfigurationSpecific = server });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Search settings");
            // Turns on searching the items directly on the database of the default import
            // configuration, as the test's name says.
            phone.Execute("toggle searchItemsDirectlyOnDbSwitch");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Single entry");
            // A new list, Count A, is counted by single entry, and a new line is started, which
            // shows the search field.
            phone.Execute("tap addListItemFab");
            // A phone whose culture writes 2,50 reads the database's text price 2.50 as it is.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // Typing Bre finds Bread in the table and fills the entry fields from that row.
            var screen = phone.Execute("type searchEntry Bre");
            Assert.Contains("barcodeEntry: <> '222'", screen);
            Assert.Contains("nameEntry: <> 'Bread'", screen);
            // The price field shows the value 2.50 written with this culture's comma.
            Assert.Contains("priceEntry: <> '2,50'", screen);
            // The culture goes back to en-US before the quantity, so the row shows the price as
            // $2.50.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            // Quantity 3 saves the line: the row shows Bread, barcode 222 and price 2.50 from the
            // table, and 3 as the counted quantity.
            Assert.Contains("| Bread | 222 • $2.50 • 0 pcs • 0 | 3 |", phone.Execute("type quantityEntry 3"));
        });

        /// <summary>Imports <paramref name="file"/> from the flyout's Import data through the default configuration.</summary>
        private static string ImportFile(Phone phone, string file)
        {
            phone.Execute("flyout");
            phone.Execute("tap Import data");
            phone.Execute("file " + file);
            phone.Execute("tap BROWSE");
            phone.Execute("tap IMPORT");
            // Returns the screen after the import is confirmed, which may be an alert for the
            // caller to check.
            return phone.Execute("answer Yes");
        }

        [Fact]
        public void An_excel_import_replaces_the_items_of_the_storage() => Run(async () =>
        {
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "Sheet", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Excel, IsDefault = true,
                ConfigurationSpecific = new ConfigurationExcel { Fields = new List<string> { "Barcode", "Name", "Price" }, ConnectedFields = new List<string> { "A", "B", "C" } }
            });
            // An old item is stored in storage 1 first, so the test can show that the import
            // removes it.
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "999", Name = "Old", StorageId = 1 });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.xlsx");
            using (var engine = new Syncfusion.XlsIO.ExcelEngine())
            {
                var workbook = engine.Excel.Workbooks.Create(1);
                // The middle row has a price but neither a barcode nor a name, and it is expected
                // to give no item.
                var rows = new[] { new[] { "111", "Milk", "1.25" }, new[] { "", "", "9" }, new[] { "222", "Bread", "2.5" } };
                // Range is 1-based, hence r + 1 and c + 1: rows 1 to 3, columns A to C.
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < 3; c++)
                        workbook.Worksheets[0].Range[r + 1, c + 1].Value = rows[r][c];
                using var stream = File.Create(file);
                workbook.SaveAs(stream);
            }
            phone.Execute("tap skipButton");
            ImportFile(phone, file);

            var items = (List<Item>)(await new SQLiteItemsService().GetItems(new[] { "" })).ResponseObject;
            // Only two items remain: Old 999 was replaced and the blank row skipped; sorting the
            // text makes the order irrelevant.
            Assert.Equal(new[] { "Bread 222 2.5", "Milk 111 1.25" }, items.Select(i => $"{i.Name} {i.Barcode} {i.Price}").OrderBy(t => t));
        });

        [Fact]
        public void A_limited_import_stops_at_the_item_limit_and_offers_the_licence() => Run(async () =>
        {
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "In", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true,
                ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Barcode" }, ConnectedFields = new List<string> { "A" }, Separator = ";" }
            });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.csv");
            // Twelve barcodes, 101 to 112, one per line with no header: two more than the ten that
            // the count below allows.
            File.WriteAllLines(file, Enumerable.Range(101, 12).Select(n => n.ToString()));
            phone.Execute("tap skipButton");

            Assert.Contains("[alert] Limited access", ImportFile(phone, file));
            // Exactly ten of the twelve rows are stored as items.
            Assert.Equal(10, (int)(await new SQLiteItemsService().GetItemsCount()).ResponseObject);
        });

        [Fact]
        public void Without_deleting_an_import_updates_the_item_of_a_known_barcode_and_its_custom_field() => Run(async () =>
        {
            var phone = Phone.Start();
            // This is the only custom field, read below by id 1, which matches Custom_1 in the
            // configuration.
            await new SQLiteCustomFieldsService().InsertCustomField(new CustomField { Name = "Shelf", Type = CustomFieldType.Text, CustomFieldFor = CustomFieldFor.Item });
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "In", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true,
                ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Barcode", "Name", "Custom_1" }, ConnectedFields = new List<string> { "A", "B", "C" }, Separator = ";" }
            });
            // Price 3 is not in the file, so it must survive the update.
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "111", Name = "Old", Price = 3, StorageId = 1 });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.csv");
            File.WriteAllText(file, "111;Milk;A3\n");
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Import");
            // Turns off deleting the items before an import, so item 111 is updated rather than
            // replaced.
            phone.Execute("toggle deleteItemsOnImportSwitch");
            phone.Execute("back");
            phone.Execute("back");
            ImportFile(phone, file);

            // Single shows that no second item was added for barcode 111.
            var item = ((List<Item>)(await new SQLiteItemsService().GetItems(new[] { "" })).ResponseObject).Single();
            Assert.Equal("Milk 111 3", $"{item.Name} {item.Barcode} {item.Price}");
            Assert.Equal("A3", ((ItemCustomField)(await new SQLiteCustomFieldsService().GetItemCustomField(item.ItemId, 1)).ResponseObject).Value);
        });

        [Fact]
        public void A_configuration_chosen_on_the_import_page_is_the_one_used() => Run(async () =>
        {
            var phone = Phone.Start();
            var configurations = new SQLiteConfigurationsService();
            await configurations.InsertConfiguration(new Configuration { Name = "In", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true, ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Name" }, ConnectedFields = new List<string> { "A" }, Separator = ";" } });
            // Other is not the default; it maps column A to Barcode and B to Name.
            await configurations.InsertConfiguration(new Configuration { Name = "Other", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Barcode", "Name" }, ConnectedFields = new List<string> { "A", "B" }, Separator = ";" } });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.csv");
            File.WriteAllText(file, "111;Milk\n");
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Import data");
            // Tapping the configuration shown opens the choice, and tapping Other selects it.
            phone.Execute("tap In");
            Assert.Contains("Other", phone.Execute("tap Other"));
            phone.Execute("file " + file);
            phone.Execute("tap BROWSE");
            phone.Execute("tap IMPORT");
            phone.Execute("answer Yes");

            var item = ((List<Item>)(await new SQLiteItemsService().GetItems(new[] { "" })).ResponseObject).Single();
            // Had the default In been used, 111 would be the name and Milk would go unread; a
            // barcode of 111 shows that Other was applied.
            Assert.Equal("111 Milk", $"{item.Barcode} {item.Name}");
        });
    }
}
