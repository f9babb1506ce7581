/*
 * Each test stores a default export configuration straight through the service, then builds a list
 * by scanning on its batch tab with CountedList. The list is exported from the lists page row menu
 * through Export, and the test reads back what arrived: a CSV or Excel file in the app's files
 * folder, a JSON body caught by a local HttpListener, or rows in a table on local PostgreSQL or
 * MariaDB. Fields names the app's values and the configuration's ConnectedFields give the names
 * they are written under, pairwise by index. The last test picks an Update configuration on the
 * export page, which binds mapped values as SQL parameters for each row.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>Exporting a counted list through its default export configuration.</summary>
    public class ExportTests : IsolatedTest
    {
        /// <summary>
        /// Paired with Columns by index: Title→List, Name→Item, Barcode→Code, Quantity→Qty.
        /// </summary>
        private static readonly List<string> Fields = new List<string> { "Title", "Name", "Barcode", "Quantity" };
        private static readonly List<string> Columns = new List<string> { "List", "Item", "Code", "Qty" };

        /// <summary>A list with 4001 counted twice and 4002 once, and the given default export configuration.</summary>
        private static async Task<Phone> CountedList(ImportExportConfigurationProvider provider, object settings)
        {
            var phone = Phone.Start();
            // IsDefault makes this the configuration that the export page uses without a choice
            // being made.
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = provider, IsDefault = true, ConfigurationSpecific = settings });
            phone.Execute("tap skipButton");
            NewListOnBatchTab(phone);
            phone.Execute("scan 4001");
            // The switch stops the first scan's prompt from coming back, so the later scans run
            // without a dialog.
            phone.Execute("toggle doNotShowAgainSwitch");
            phone.Execute("tap OK");
            phone.Execute("scan 4002");
            // A second scan of 4001 raises its quantity to 2 instead of adding a row, as the
            // exported rows show.
            phone.Execute("scan 4001");
            phone.Execute("back");
            return phone;
        }

        private static string Export(Phone phone)
        {
            phone.Execute("tap \uf142");
            // The export page offers the default configuration, Out, before Export is tapped.
            Assert.Contains("Out", phone.Execute("tap Export action"));
            return phone.Execute("tap Export");
        }

        [Fact]
        public void A_list_is_exported_to_csv_marked_exported_and_asks_before_a_second_export() => Run(async () =>
        {
            var phone = await CountedList(ImportExportConfigurationProvider.Csv, new ConfigurationCsv { Fields = Fields, ConnectedFields = Columns, Separator = ";", RecordDelimiter = "\n", ExportWithHeaders = true });
            Assert.StartsWith("== ListsPage", Export(phone));

            var file = Directory.GetFiles(App.FilesDirectory, "Out_*.csv").Single();
            // The header line is ConnectedFields joined by ';', and each record ends in the "\n"
            // delimiter.
            Assert.Equal("List;Item;Code;Qty\nCount A;4002;4002;1\nCount A;4001;4001;2\n", File.ReadAllText(file));
            Assert.True(((List<List>)(await new SQLiteListsService().GetLists()).ResponseObject).Single().IsExported);

            // Once a list is flagged IsExported, a second export first alerts that it was already
            // exported.
            Assert.Contains("[alert] List already exported", Export(phone));
        });

        [Fact]
        public void An_empty_list_is_refused_before_the_export_page() => Run(() =>
        {
            var phone = Phone.Start();
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Empty");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("back");
            phone.Execute("tap \uf142");
            // A list with no rows fails with the ExportFailed alert as soon as the export action
            // is chosen.
            Assert.Contains("[alert] " + MobileInventory.Resources.AppResources.ExportFailed, phone.Execute("tap Export action"));
            return Task.CompletedTask;
        });

        [Fact]
        public void A_list_is_posted_as_json_to_the_configurations_url() => Run(async () =>
        {
            // Binding a TcpListener to port 0 lets the system pick a free port; stopping it frees
            // that port for the HttpListener.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // HttpListener prefixes must end in '/', hence the trailing slash.
            var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/stock/";
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Accepts the one request the export makes and reads its body. Closing the response
            // lets the app's post complete.
            var body = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                context.Response.Close();
                return text;
            });

            var phone = await CountedList(ImportExportConfigurationProvider.Json, new ConfigurationJson { Fields = Fields, ConnectedFields = Columns, Url = url });
            Export(phone);
            // The list posts as a JSON array of objects keyed by ConnectedFields, with every value
            // as a string, quantity included.
            Assert.Equal("[{\"List\":\"Count A\",\"Item\":\"4002\",\"Code\":\"4002\",\"Qty\":\"1\"},{\"List\":\"Count A\",\"Item\":\"4001\",\"Code\":\"4001\",\"Qty\":\"2\"}]", await body);
        });
    
        [Fact]
        public void A_list_is_exported_to_an_excel_workbook_with_headers() => Run(async () =>
        {
            var phone = await CountedList(ImportExportConfigurationProvider.Excel, new ConfigurationExcel { Fields = Fields, ConnectedFields = Columns, ExportWithHeaders = true });
            Export(phone);

            using var engine = new Syncfusion.XlsIO.ExcelEngine();
            using var file = File.OpenRead(Directory.GetFiles(App.FilesDirectory, "Out_*.xlsx").Single());
            var sheet = engine.Excel.Workbooks.Open(file).Worksheets[0];
            // Row 1 holds the header names; the list's two records follow in rows 2 and 3, with
            // 4001's count of 2 in row 3.
            Assert.Equal(new[] { "List", "Item", "Code", "Qty" }, Enumerable.Range(1, 4).Select(c => sheet.Range[1, c].Value));
            Assert.Equal(new[] { "Count A", "4001", "4001", "2" }, Enumerable.Range(1, 4).Select(c => sheet.Range[3, c].Value));
        });

        [Fact]
        public void An_excel_export_places_each_items_picture_at_the_set_size_beside_numeric_cells() => Run(async () =>
        {
            var phone = Phone.Start();
            var photo = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "milk.png");
            // Writes a picture file for the item's ImagePath to point at.
            File.WriteAllBytes(photo, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            await new SQLiteItemsService().InsertItem(new Item { Barcode = "111", Name = "Milk", StorageId = 1, ImagePath = photo });
            // The Image field goes out in the third column, sized 40 by 30.
            var excel = new ConfigurationExcel { Fields = new List<string> { "Barcode", "Quantity", "Image" }, ConnectedFields = new List<string> { "Code", "Qty", "Photo" }, ImageWidth = 40, ImageHeight = 30 };
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = ImportExportConfigurationProvider.Excel, IsDefault = true, ConfigurationSpecific = excel });
            phone.Execute("tap skipButton");
            NewListOnBatchTab(phone);
            phone.Execute("scan 111");
            phone.Execute("back");
            Export(phone);

            using var workbook = new ClosedXML.Excel.XLWorkbook(Directory.GetFiles(App.FilesDirectory, "Out_*.xlsx").Single());
            var sheet = workbook.Worksheet(1);
            // With no headers, row 1 is the record itself: the barcode as text and the quantity as
            // the number 1.
            Assert.Equal("111", sheet.Cell(1, 1).GetText());
            Assert.Equal(1, sheet.Cell(1, 2).GetDouble());
            var picture = sheet.Pictures.Single();
            // The picture is anchored at row 1, column 3, the Image field's column, with the
            // configured width and height.
            Assert.Equal((1, 3, 40, 30), (picture.TopLeftCell.Address.RowNumber, picture.TopLeftCell.Address.ColumnNumber, picture.Width, picture.Height));
        });
    
        private static async Task ListIsInsertedIntoATable(ImportExportConfigurationProvider provider)
        {
            var table = "counts_" + System.Guid.NewGuid().ToString("N");
            // The qty column is decimal(10,2), so counts read back as 2.00 and 1.00.
            Query(provider, $"CREATE TABLE {table} (list varchar(255), item varchar(255), code varchar(255), qty decimal(10,2))");
            var settings = Server(provider, table);
            settings.Fields = Fields;
            // ConnectedFields names the target table's columns for each field.
            settings.ConnectedFields = new List<string> { "list", "item", "code", "qty" };
            var phone = await CountedList(provider, settings);
            Assert.StartsWith("== ListsPage", Export(phone));

            // Sorting by code gives a fixed order to compare against.
            Assert.Equal(new[] { "Count A;4001;4001;2.00", "Count A;4002;4002;1.00" }, Query(provider, $"SELECT list, item, code, qty FROM {table} ORDER BY code"));
        }

        [Fact]
        public void A_list_is_inserted_into_a_postgresql_table_with_typed_values() => Run(() => ListIsInsertedIntoATable(ImportExportConfigurationProvider.PostgreSQL));

        [Fact]
        public void A_list_is_inserted_into_a_mariadb_table() => Run(() => ListIsInsertedIntoATable(ImportExportConfigurationProvider.MySQL));

        [Fact]
        public void An_update_configuration_chosen_on_the_export_page_binds_its_mapped_parameters_for_each_row() => Run(async () =>
        {
            var table = "stock_" + System.Guid.NewGuid().ToString("N");
            Query(ImportExportConfigurationProvider.PostgreSQL, $"CREATE TABLE {table} (code varchar(255), qty decimal(10,2)); INSERT INTO {table} VALUES ('4001', 5), ('4002', 5), ('4003', 5)");
            var update = Server(ImportExportConfigurationProvider.PostgreSQL, null);
            // The query uses @qty and @code, and ConnectedFields binds Quantity and Barcode to
            // them.
            update.Query = $"UPDATE {table} SET qty = qty - @qty WHERE code = @code";
            update.Fields = new List<string> { "Barcode", "Quantity" };
            update.ConnectedFields = new List<string> { "@code", "@qty" };
            var phone = await CountedList(ImportExportConfigurationProvider.Csv, new ConfigurationCsv { Fields = Fields, ConnectedFields = Columns });
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Stock update", Type = ImportExportConfigurationType.Update, Provider = ImportExportConfigurationProvider.PostgreSQL, ConfigurationSpecific = update });
            phone.Execute("tap \uf142");
            phone.Execute("tap Export action");
            // Tapping Out opens the configuration choice, where the Update configuration is picked
            // instead of the default CSV.
            phone.Execute("tap Out");
            phone.Execute("tap Stock update");
            Assert.StartsWith("== ListsPage", phone.Execute("tap Export"));

            // Each counted row subtracts its quantity: 4001 5−2=3, 4002 5−1=4, while 4003, never
            // scanned, stays at 5.
            Assert.Equal(new[] { "4001;3.00", "4002;4.00", "4003;5.00" }, Query(ImportExportConfigurationProvider.PostgreSQL, $"SELECT code, qty FROM {table} ORDER BY code"));
        });
    }
}
