/*
 * Opens one shared SQLite connection to a database file in the app's local data folder, then
 * builds and upgrades the schema. CreateTables creates every model table, seeds default rows when
 * tables are empty, and records the app version. It then runs numbered one-time migrations, each
 * guarded by the LatestFixVersion preference and bumping it when done. It also installs triggers
 * that keep Item.Stock in step with ListItem changes. Subclasses reach the same connection through
 * GetDatabaseConnection, which switches on write-ahead logging before handing it out.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.Resources;
using MobileInventory.Helpers.Classes;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;

#nullable enable
namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Base for the SQLite services; all instances and subclasses share the static connection
    /// below.
    /// </summary>
    public class SQLiteBaseDatabase
    {
        private static readonly string _databasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MobileInventoryDB.db3");
        /// <summary>
        /// Lazy defers opening until first use and builds a single connection for the whole
        /// process. Create makes the file if it is missing.
        /// </summary>
        private static readonly Lazy<SQLiteAsyncConnection> _databaseConnectionHolder = new Lazy<SQLiteAsyncConnection>(() => new SQLiteAsyncConnection(_databasePath, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache));
        private static SQLiteAsyncConnection DatabaseConnection => _databaseConnectionHolder.Value;
        /// <summary>
        /// Enables write-ahead logging on every call before returning the shared connection. If
        /// that throws, an error dialog naming this class is shown and callers receive null, so
        /// they must check before use.
        /// </summary>
        protected static async Task<SQLiteAsyncConnection> GetDatabaseConnection()
        {
            try
            {
                await DatabaseConnection.EnableWriteAheadLoggingAsync().ConfigureAwait(false);
                return DatabaseConnection;
            }
            catch (Exception Error)
            {
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + Error.Message, AppResources.OK);
                return null!;
            }
        }
        /// <summary>
        /// Table creation comes first because the seeding, version and migration steps below query
        /// these tables. Any exception stops the remaining steps and only shows a dialog, since an
        /// async void method cannot pass the error to its caller.
        /// </summary>
        public static async void CreateTables()
        {
            try
            {
                await DatabaseConnection.CreateTableAsync<Storage>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<Item>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<CustomField>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<ItemCustomField>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<List>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<ListCustomField>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<ListItemCustomField>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<User>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<ListType>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<ListItem>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<Category>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<Tag>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<MeasurementUnit>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<Configuration>().ConfigureAwait(false);
                await DatabaseConnection.CreateTableAsync<Setting>().ConfigureAwait(false);
                // A first run leaves Storage empty, so one default storage is inserted and its id
                // saved as CurrentStorageId.
                if ((await DatabaseConnection.Table<Storage>().ToListAsync()).Count == 0)
                {
                    await DatabaseConnection.InsertAsync(new Storage { Name = AppResources.MainStorage });
                    // The generated key is read back from the first row because the inserted
                    // object's id is not taken from InsertAsync here.
                    var firstStorageId = (await DatabaseConnection.Table<Storage>().FirstOrDefaultAsync()).StorageId;
                    Preferences.Set("CurrentStorageId", firstStorageId);
                }
                if ((await DatabaseConnection.Table<MeasurementUnit>().ToListAsync()).Count == 0)
                {
                    // Seeds three units, with only the first marked as default.
                    await DatabaseConnection.InsertAsync(new MeasurementUnit { Name = AppResources.MU_Pcs, IsDefault = true});
                    await DatabaseConnection.InsertAsync(new MeasurementUnit { Name = AppResources.MU_Kg, IsDefault = false });
                    await DatabaseConnection.InsertAsync(new MeasurementUnit { Name = AppResources.MU_L, IsDefault = false });
                }

                // Store Application Version
                if (await DatabaseConnection.Table<Setting>().Where(s => s.Name == "AppVersion").FirstOrDefaultAsync() != null)
                {
                    // Updates the stored AppVersion row only when it differs from the running
                    // version, so repeat launches write nothing.
                    var appVersion = await DatabaseConnection.Table<Setting>().Where(s => s.Name == "AppVersion").FirstOrDefaultAsync();
                    if (appVersion.Value != VersionTracking.CurrentVersion)
                    {
                        appVersion.Value = VersionTracking.CurrentVersion;
                        await DatabaseConnection.UpdateAsync(appVersion);
                    }
                }
                else
                {
                    await DatabaseConnection.InsertAsync(new Setting { Name = "AppVersion", Value = VersionTracking.CurrentVersion });
                }

                // ALL FIXES needed for updating to new app versions should go from here

                // On v1.0.12 there was more than one trigger for each action, this cleans and leaves only one for each
                if (PreferencesHelpers.GetLatestFixVersion() < 1)
                {
                    // Drops the stock triggers so the CREATE TRIGGER IF NOT EXISTS statements
                    // below recreate exactly one of each.
                    await DatabaseConnection.ExecuteAsync("DROP TRIGGER IF EXISTS listItem_insert");
                    await DatabaseConnection.ExecuteAsync("DROP TRIGGER IF EXISTS listItem_delete");
                    await DatabaseConnection.ExecuteAsync("DROP TRIGGER IF EXISTS listItem_update");
                    Preferences.Set("LatestFixVersion", 1);
                }

                // TRIGGERS FOR CALCULATE ITEM STOCK
                await DatabaseConnection.ExecuteAsync("CREATE TRIGGER IF NOT EXISTS listItem_insert AFTER INSERT ON ListItem BEGIN UPDATE Item SET Stock = (SELECT CASE StockChange WHEN 3 THEN NEW.Quantity WHEN 0 THEN(IFNULL(Stock, 0) + NEW.Quantity) WHEN 1 THEN(IFNULL(Stock, 0) - NEW.Quantity) WHEN 2 THEN Stock END FROM List INNER JOIN ListItem On ListItem.ListId = List.ListId WHERE List.ListId = NEW.ListId) WHERE ItemId = NEW.ItemId; END;");
                // On delete, the list's StockChange mode decides the correction: 0 subtracts the
                // removed Quantity, 1 adds it back, and 2 leaves Stock alone. For example, Stock
                // 10 with an out-list row of 3 removed becomes 13. For mode 3, Stock is rebuilt.
                // It starts from a Quantity in the highest-numbered mode-3 list that still holds
                // the item, or from PredefinedStock if there is none. It then adds the sums of
                // mode-0 rows and subtracts the sums of mode-1 rows. Any other mode keeps Stock,
                // or sets it to 0 if it was null.
                await DatabaseConnection.ExecuteAsync("CREATE TRIGGER IF NOT EXISTS listItem_delete AFTER DELETE ON ListItem FOR EACH ROW BEGIN UPDATE Item SET Stock = (SELECT CASE StockChange WHEN 3 THEN  (IFNULL((SELECT Quantity FROM ListItem WHERE ListId = (SELECT MAX(List.ListId) FROM List INNER JOIN ListItem ON ListItem.ListId = List.ListId WHERE StockChange = 3 AND ListItem.ItemId = OLD.ItemId)), IFNULL(PredefinedStock, 0)) + (SELECT SUM(IFNULL(Quantity, 0)) FROM ListItem INNER JOIN List ON List.ListId = ListItem.ListId WHERE List.StockChange = 0 AND ListItem.ItemId = OLD.ItemId) - (SELECT SUM(IFNULL(Quantity, 0)) FROM ListItem INNER JOIN List ON List.ListId = ListItem.ListId WHERE List.StockChange = 1 AND ListItem.ItemId = OLD.ItemId)) WHEN 0 THEN(IFNULL(Stock, 0) - OLD.Quantity) WHEN 1 THEN(IFNULL(Stock, 0) + OLD.Quantity) WHEN 2 THEN Stock ELSE IFNULL(Stock,0) END FROM List WHERE List.ListId = OLD.ListId) WHERE ItemId = OLD.ItemId; END; ");
                // Fires only when Quantity changes. Mode 0 swaps the old amount for the new one:
                // Stock 10, Quantity 4 to 6 gives 10 - 4 + 6 = 12. Mode 1 does the reverse, mode 3
                // sets Stock to the new Quantity, and mode 2 leaves it.
                await DatabaseConnection.ExecuteAsync("CREATE TRIGGER IF NOT EXISTS listItem_update AFTER UPDATE OF Quantity ON ListItem BEGIN UPDATE Item SET Stock = (SELECT CASE StockChange WHEN 3 THEN NEW.Quantity WHEN 0 THEN((IFNULL(Stock, 0) - OLD.Quantity) + NEW.Quantity) WHEN 1 THEN((IFNULL(Stock, 0) + OLD.Quantity) - NEW.Quantity) WHEN 2 THEN Stock END FROM List INNER JOIN ListItem On ListItem.ListId = List.ListId WHERE List.ListId = NEW.ListId) WHERE ItemId = NEW.ItemId; END;");

                // Scanner Searches by field (added on v1.0.14) Discarted to add this functionality on v2
                if (PreferencesHelpers.GetLatestFixVersion() < 2)
                {
                    // Fix step 2 drops this table once; the preference stops it from running on
                    // later launches.
                    await DatabaseConnection.DropTableAsync<ScannerSearchByField>();
                    Preferences.Set("LatestFixVersion", 2);
                }

                // List Examine Fields Config as Preference instead of DB Table
                if (PreferencesHelpers.GetLatestFixVersion() < 3)
                {
                    // Looks the table up in sqlite_master first, so the migration skips databases
                    // that never had the table.
                    var sqlLastMigration = "SELECT * FROM sqlite_master WHERE type = 'table' AND tbl_name = 'ExamineItemsFieldsConfiguration'";
                    var tablesFound = await DatabaseConnection.QueryAsync<SqliteSchema>(sqlLastMigration).ConfigureAwait(false);
                    if (tablesFound.Count > 0)
                    {
                        // Moves the stored JSON into a preference by deserializing and
                        // reserializing it as a list of fields, then drops the old table.
                        var configuration = await DatabaseConnection.Table<ExamineItemsFieldsConfiguration>().FirstOrDefaultAsync().ConfigureAwait(false);
                        var examineItemsFields = JsonConvert.DeserializeObject<List<ExamineItemsField>>(configuration.ConfigurationJson);
                        Preferences.Set("ExamineItemsFieldsConfiguration", JsonConvert.SerializeObject(examineItemsFields));
                        await DatabaseConnection.DropTableAsync<ExamineItemsFieldsConfiguration>().ConfigureAwait(false);
                    }
                    // Set even when the table was absent, so this check runs at most once per
                    // install.
                    Preferences.Set("LatestFixVersion", 3);
                }

            }
            catch (Exception Error)
            {
                // Shows the error with this class's name; there is no retry, so later steps stay
                // undone until the next call.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + Error.Message, AppResources.OK);
            }
        }
    }

    /// <summary>
    /// Maps rows of sqlite_master, where each property name matches a column name so QueryAsync can
    /// fill it.
    /// </summary>
    public class SqliteSchema
    {
        //https://www.sqlite.org/schematab.html
        public string? type { get; set; }
        public string? name { get; set; }
        public string? tbl_name { get; set; }
        public int rootpage { get; set; }
        public string? sql { get; set; } // <-- This is the columns Definition
    }
}
