/*
 * These tests exercise the SQLite data layer directly, without the Phone. CreateTables builds the
 * schema and then polls until the stored latest fix version reaches 3, which the tests use as the
 * sign that startup work has finished. Database opens a second connection to the same file to read
 * sqlite_master and the settings. One test walks each list kind through inserting, updating and
 * deleting a row to check the stock triggers. The last test checks that a failed service call both
 * answers Error and raises an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Data.SQLiteServices;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Services;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MobileInventory.Tests
{
    public class DataLayerTests : IsolatedTest
    {
        private static async Task CreateTables()
        {
            SQLiteBaseDatabase.CreateTables();
            // The schema call gives back no task to await, so polling the fix-version preference
            // until 3 is how the test knows the work has finished.
            await WaitFor(() => PreferencesHelpers.GetLatestFixVersion() == 3);
        }

        /// <summary>
        /// A separate connection to the same database file, used only for reads that the services
        /// do not offer.
        /// </summary>
        private static SQLiteAsyncConnection Database() =>
            new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "MobileInventoryDB.db3"));

        [Fact]
        public void CreateTables_makes_the_tables_and_seeds_storage_units_and_version() => Run(async () =>
        {
            await CreateTables();

            var tables = (await Database().QueryAsync<SqliteSchema>("SELECT * FROM sqlite_master WHERE type = 'table'")).Select(t => t.name).ToList();
            foreach (var table in new[] { "Storage", "Item", "CustomField", "ItemCustomField", "List", "ListCustomField", "ListItemCustomField", "User", "ListType", "ListItem", "Category", "Tag", "MeasurementUnit", "Configuration", "Setting" })
                Assert.Contains(table, tables);
            var triggers = await Database().QueryAsync<SqliteSchema>("SELECT * FROM sqlite_master WHERE type = 'trigger'");
            // The stock triggers are exactly three, one each for ListItem insert, update and
            // delete; sorting by name makes the comparison independent of schema order.
            Assert.Equal(new[] { "listItem_delete", "listItem_insert", "listItem_update" }, triggers.Select(t => t.name).OrderBy(n => n));

            var storages = (List<Storage>)(await new SQLiteStoragesService().GetStorages()).ResponseObject;
            Assert.Equal("Main storage", Assert.Single(storages).Name);
            // The single seeded storage also becomes the current storage in preferences.
            Assert.Equal(storages[0].StorageId, PreferencesHelpers.GetCurrentStorage());

            var units = (List<MeasurementUnit>)(await new SQLiteMeasurementUnitsService().GetMeasurementUnits()).ResponseObject;
            Assert.Equal(new[] { "pcs", "kg", "l" }, units.OrderBy(u => u.MeasurementUnitId).Select(u => u.Name));
            Assert.Equal("pcs", Assert.Single(units, u => u.IsDefault).Name);

            var version = await Database().Table<Setting>().Where(s => s.Name == "AppVersion").ToListAsync();
            Assert.Equal(VersionTracking.CurrentVersion, Assert.Single(version).Value);

            // A second start seeds nothing again.
            Preferences.Set("LatestFixVersion", 2);
            // Dropping the version to 2 makes startup reach the fix step again. Waiting for 3
            // confirms the step reran, and the counts show that no storage or unit was seeded
            // twice.
            await CreateTables();
            Assert.Single((List<Storage>)(await new SQLiteStoragesService().GetStorages()).ResponseObject);
            Assert.Equal(3, ((List<MeasurementUnit>)(await new SQLiteMeasurementUnitsService().GetMeasurementUnits()).ResponseObject).Count);
        });

        [Fact]
        public void Stock_triggers_move_the_item_stock_by_the_list_stock_change() => Run(async () =>
        {
            await CreateTables();
            var lists = new SQLiteListsService();
            var items = new SQLiteItemsService();

            async Task<int> NewList(int stockChange)
            {
                await lists.InsertList(new List { Title = "List", Date = DateTime.Now, StockChange = stockChange, StorageId = 1 });
                // The highest list id is taken as the new list's id, which holds while nothing
                // else inserts lists.
                return (int)(await lists.GetMaxListId()).ResponseObject;
            }
            async Task<Item> NewItem(string barcode)
            {
                // Each item starts at Stock 10 with PredefinedStock 2, the base that a new-stock
                // delete rebuilds from.
                await items.InsertItem(new Item { Name = "Bolt", Barcode = barcode, Stock = 10, PredefinedStock = 2, StorageId = 1 });
                return (Item)(await items.GetItem(barcode)).ResponseObject;
            }
            async Task<decimal> Stock(Item item) => ((Item)(await items.GetItem(item.ItemId)).ResponseObject).Stock;

            // Stock 10; a row of 7 is added to a list of each kind, changed to 4, then deleted as
            // the list's last row.
            var cases = new[]
            {
                (StockChange: 0, AfterInsert: 17m, AfterUpdate: 14m, AfterDelete: 10m),  // Add
                (StockChange: 1, AfterInsert: 3m, AfterUpdate: 6m, AfterDelete: 10m),    // Subtract
                (StockChange: 2, AfterInsert: 10m, AfterUpdate: 10m, AfterDelete: 10m),  // No change
                (StockChange: 3, AfterInsert: 7m, AfterUpdate: 4m, AfterDelete: 12m),    // New stock; the delete rebuilds it: 2 + 15 - 5
            };
            foreach (var c in cases)
            {
                // Each case uses its own item (code0…code3), so stock changes from one case cannot
                // leak into another.
                var item = await NewItem("code" + c.StockChange);
                if (c.StockChange == 3)
                {
                    // An add list of 15 and a subtract list of 5 take stock from 10 to 20, giving
                    // the rebuild a history to sum.
                    await lists.InsertListItem(new ListItem { ListId = await NewList(0), ItemId = item.ItemId, Quantity = 15 });
                    await lists.InsertListItem(new ListItem { ListId = await NewList(1), ItemId = item.ItemId, Quantity = 5 });
                    Assert.Equal(20m, await Stock(item));
                }
                var listId = await NewList(c.StockChange);
                var listItem = new ListItem { ListId = listId, ItemId = item.ItemId, Quantity = 7 };
                await lists.InsertListItem(listItem);
                // Inserting 7 gives add 10+7=17, subtract 10−7=3, no change 10, and new stock 7
                // outright.
                Assert.Equal(c.AfterInsert, await Stock(item));

                listItem.Quantity = 4;
                // The update moves stock by the change of 7→4: add 17−3=14, subtract 3+3=6, while
                // new stock becomes 4.
                await lists.UpdateListItem(listItem);
                Assert.Equal(c.AfterUpdate, await Stock(item));

                await lists.DeleteListItem(listId, listItem.ListItemId);
                // Add and subtract return to 10. Deleting the list's last new-stock row recomputes
                // the stock from the other lists instead.
                Assert.Equal(c.AfterDelete, await Stock(item));
            }
        });

        [Fact]
        public void A_failing_service_call_answers_Error_and_tells_the_user_through_DialogService() => Run(async () =>
        {
            // The dialog service shows alerts on Application.MainPage, so a page is installed
            // first.
            DependencyService.Register<DialogService>();
            var page = new ContentPage { IsPlatformEnabled = true };
            new Application { MainPage = page };
            AlertArguments alert = null;
            // Captures the alert the failure raises and answers it at once, so the awaited alert
            // completes instead of leaving the call waiting.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (sender, arguments) =>
            {
                alert = arguments;
                arguments.SetResult(false);
            });
            await CreateTables();

            // A category that is no longer there.
            var response = await new SQLiteCategoriesService().DeleteCategory(42);

            // The service catches the failure and returns Error rather than throwing.
            Assert.Equal(ResponseType.Error, response.ResponseType);
            Assert.Equal("Error", alert.Title);
            // The alert text begins with the failing service's full type name.
            Assert.StartsWith(typeof(SQLiteCategoriesService).FullName, alert.Message);
        });
    }
}
