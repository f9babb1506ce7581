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
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "In", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.Csv, IsDefault = true,
                ConfigurationSpecific = new ConfigurationCsv { Fields = new List<string> { "Barcode", "Name", "Category" }, ConnectedFields = new List<string> { "code", "title", "group" }, Separator = ";", IsFirstRowHeaders = true }
            });
            var file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "stock.csv");
            File.WriteAllText(file, "title;code;group\nMilk;111;Dairy\nBread;222;Bakery\n");
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            Assert.Contains("In", phone.Execute("tap Import data"));
            phone.Execute("file " + file);
            Assert.Contains("stock.csv", phone.Execute("tap BROWSE"));
            Assert.Contains("[alert] Import", phone.Execute("tap IMPORT"));
            var screen = phone.Execute("answer Yes");
            if (screen.Contains("[alert]"))
                phone.Execute("answer OK");

            screen = phone.Execute("tap Items");
            Assert.Contains("Milk | 111", screen);
            Assert.Contains("Bread | 222", screen);
            var categories = (List<Category>)(await new SQLiteCategoriesService().GetCategories()).ResponseObject;
            Assert.Equal(new[] { "Bakery", "Dairy" }, categories.ConvertAll(c => c.Name).ToArray().OrderBy(n => n));
        });
    
        [Fact]
        public void Items_are_imported_from_a_postgresql_table() => Run(async () =>
        {
            var table = "goods_" + System.Guid.NewGuid().ToString("N");
            using (var connection = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=stock;Username=postgres;Password=inventory"))
            {
                connection.Open();
                using var create = connection.CreateCommand();
                create.CommandText = $"CREATE TABLE {table} (code varchar(20), title varchar(50), price decimal(10,2)); INSERT INTO {table} VALUES ('111', 'Milk', 1.25), ('222', 'Bread', 2.50)";
                create.ExecuteNonQuery();
            }
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "Warehouse", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.PostgreSQL, IsDefault = true,
                ConfigurationSpecific = new ConfigurationSQL { Server = "127.0.0.1:5432", Database = "stock", Username = "postgres", Password = "inventory", Table = table, Fields = new List<string> { "Barcode", "Name", "Price" }, ConnectedFields = new List<string> { "code", "title", "price" } }
            });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            Assert.Contains("Warehouse", phone.Execute("tap Import data"));
            Assert.Contains("[alert] Import", phone.Execute("tap IMPORT"));
            if (phone.Execute("answer Yes").Contains("[alert]"))
                phone.Execute("answer OK");

            var screen = phone.Execute("tap Items");
            Assert.Contains("Milk | 111", screen);
            Assert.Contains("Bread | 222", screen);
        });

        [Fact]
        public void Counting_searches_the_items_directly_in_the_default_postgresql_table() => Run(async () =>
        {
            var table = "goods_" + System.Guid.NewGuid().ToString("N");
            using (var connection = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=stock;Username=postgres;Password=inventory"))
            {
                connection.Open();
                using var create = connection.CreateCommand();
                create.CommandText = $"CREATE TABLE {table} (code varchar(20), title varchar(50)); INSERT INTO {table} VALUES ('111', 'Milk'), ('222', 'Bread')";
                create.ExecuteNonQuery();
            }
            var phone = Phone.Start();
            await new SQLiteConfigurationsService().InsertConfiguration(new Configuration
            {
                Name = "Warehouse", Type = ImportExportConfigurationType.Import, Provider = ImportExportConfigurationProvider.PostgreSQL, IsDefault = true,
                ConfigurationSpecific = new ConfigurationSQL { Server = "127.0.0.1:5432", Database = "stock", Username = "postgres", Password = "inventory", Table = "public." + table, Fields = new List<string> { "Barcode", "Name", "Code" }, ConnectedFields = new List<string> { "code", "title", null } }
            });
            phone.Execute("tap skipButton");
            phone.Execute("flyout");
            phone.Execute("tap Settings");
            phone.Execute("tap Search settings");
            phone.Execute("toggle searchItemsDirectlyOnDbSwitch");
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Single entry");
            phone.Execute("tap addListItemFab");
            var screen = phone.Execute("type searchEntry Bre");
            Assert.Contains("barcodeEntry: <> '222'", screen);
            Assert.Contains("nameEntry: <> 'Bread'", screen);
            Assert.Contains("| Bread | 222 · pcs | 3 |", phone.Execute("type quantityEntry 3"));
        });
    }
}
