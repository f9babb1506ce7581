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
        private static readonly List<string> Fields = new List<string> { "Title", "Name", "Barcode", "Quantity" };
        private static readonly List<string> Columns = new List<string> { "List", "Item", "Code", "Qty" };

        /// <summary>A list with 4001 counted twice and 4002 once, and the given default export configuration.</summary>
        private static async Task<Phone> CountedList(ImportExportConfigurationProvider provider, object settings)
        {
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration { Name = "Out", Type = ImportExportConfigurationType.Export, Provider = provider, IsDefault = true, ConfigurationSpecific = settings });
            phone.Execute("tap skipButton");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Batch entry");
            phone.Execute("scan 4001");
            phone.Execute("toggle doNotShowAgainSwitch");
            phone.Execute("tap OK");
            phone.Execute("scan 4002");
            phone.Execute("scan 4001");
            phone.Execute("back");
            return phone;
        }

        private static string Export(Phone phone)
        {
            phone.Execute("tap \uf142");
            Assert.Contains("Out", phone.Execute("tap Export action"));
            return phone.Execute("tap Export");
        }

        [Fact]
        public void A_list_is_exported_to_csv_marked_exported_and_asks_before_a_second_export() => Run(async () =>
        {
            var phone = await CountedList(ImportExportConfigurationProvider.Csv, new ConfigurationCsv { Fields = Fields, ConnectedFields = Columns, Separator = ";", RecordDelimiter = "\n", ExportWithHeaders = true });
            Assert.StartsWith("== ListsPage", Export(phone));

            var file = Directory.GetFiles(App.FilesDirectory, "Out_*.csv").Single();
            Assert.Equal("List;Item;Code;Qty\nCount A;4002;4002;1\nCount A;4001;4001;2\n", File.ReadAllText(file));
            Assert.True(((List<List>)(await new SQLiteListsService().GetLists()).ResponseObject).Single().IsExported);

            Assert.Contains("[alert] List already exported", Export(phone));
        });

        [Fact]
        public void A_list_is_posted_as_json_to_the_configurations_url() => Run(async () =>
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/stock/";
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            var body = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                context.Response.Close();
                return text;
            });

            var phone = await CountedList(ImportExportConfigurationProvider.Json, new ConfigurationJson { Fields = Fields, ConnectedFields = Columns, Url = url });
            Export(phone);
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
            Assert.Equal(new[] { "List", "Item", "Code", "Qty" }, Enumerable.Range(1, 4).Select(c => sheet.Range[1, c].Value));
            Assert.Equal(new[] { "Count A", "4001", "4001", "2" }, Enumerable.Range(1, 4).Select(c => sheet.Range[3, c].Value));
        });
    
        /// <summary>The PostgreSQL server that .ci/run starts on this machine.</summary>
        private const string PostgresConnection = "Host=127.0.0.1;Port=5432;Database=stock;Username=postgres;Password=inventory";

        [Fact]
        public void A_list_is_inserted_into_a_postgresql_table_with_typed_values() => Run(async () =>
        {
            var table = "counts_" + System.Guid.NewGuid().ToString("N");
            using (var connection = new Npgsql.NpgsqlConnection(PostgresConnection))
            {
                connection.Open();
                using var create = connection.CreateCommand();
                create.CommandText = $"CREATE TABLE {table} (list varchar(255), item varchar(255), code varchar(255), qty decimal(10,2))";
                create.ExecuteNonQuery();
            }
            var phone = await CountedList(ImportExportConfigurationProvider.PostgreSQL, new ConfigurationSQL
            {
                Server = "127.0.0.1:5432", Database = "stock", Username = "postgres", Password = "inventory", Table = table,
                Fields = Fields, ConnectedFields = new List<string> { "list", "item", "code", "qty" }
            });
            Assert.StartsWith("== ListsPage", Export(phone));

            using (var connection = new Npgsql.NpgsqlConnection(PostgresConnection))
            {
                connection.Open();
                using var read = connection.CreateCommand();
                read.CommandText = $"SELECT list, item, code, qty FROM {table} ORDER BY code";
                using var reader = read.ExecuteReader();
                var rows = new List<string>();
                while (reader.Read())
                    rows.Add($"{reader.GetString(0)};{reader.GetString(1)};{reader.GetString(2)};{reader.GetDecimal(3)}");
                Assert.Equal(new[] { "Count A;4001;4001;2.00", "Count A;4002;4002;1.00" }, rows);
            }
        });
    }
}
