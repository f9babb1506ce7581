/*
 * Stores and looks up items in SQLite, with most reads scoped to the storage currently selected in
 * preferences. Every public method fetches the connection from the base class, runs its query and
 * wraps the outcome in a ServiceResponse: Success with any result in ResponseObject, or Error
 * after showing an alert. The keyboard and scanner searches read comma-separated field lists from
 * preferences. They query the built-in Item columns first, then query the entries containing
 * "Custom_" through the ItemCustomField table, merging the results by ItemId. The deletes remove
 * ItemCustomField rows before the Item rows they belong to.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Has no fields of its own, so each call reads the current storage and the search preferences
    /// afresh.
    /// </summary>
    public class SQLiteItemsService : SQLiteBaseDatabase, IItemsService
    {
        /// <summary>
        /// Looks up by primary key across all storages. A missing id still gives Success, with a
        /// null ResponseObject from FirstOrDefaultAsync.
        /// </summary>
        public async Task<ServiceResponse> GetItem(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var item = await connection.Table<Item>().Where(i => i.ItemId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = item;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Matches only within the current storage, so the same barcode stored under another
        /// storage is not found. If several items in this storage share it, the first row returned
        /// is used.
        /// </summary>
        public async Task<ServiceResponse> GetItem(string barcode)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                int currentStorageId = PreferencesHelpers.GetCurrentStorage();
                var item = await connection.Table<Item>().Where(i => i.Barcode == barcode && i.StorageId == currentStorageId).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = item;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Keyboard search, where each element of searchText is one word. Within a built-in field
        /// every word must appear (the words are ANDed), and the groups for the different fields
        /// are ORed. Custom fields then top up the list while it is below the configured result
        /// limit, and the merged list is cut to that limit.
        /// </summary>
        public async Task<ServiceResponse> GetItems(string[] searchText)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                int currentStorageId = PreferencesHelpers.GetCurrentStorage();

                string useCustomField = PreferencesHelpers.GetKeyboardSearchByFields();
                // The preference is a comma-separated list such as "Name,Code,Custom_3". Entries
                // containing "Custom_" name custom fields, and the rest name Item columns handled
                // by the branches below.
                var keyboardSearchByFields = useCustomField.Split(',').ToList();

                // The SQL ends with an open "((" that the loop closes. Each field's word loop adds
                // one ")" to end its group. After each field, either " OR (" opens the next group
                // or a final ")" closes the outer one.
                string query = $@"SELECT i.ItemId AS ItemId, i.Name AS Name, i.Barcode AS Barcode, i.Code AS Code, i.Price AS Price, i.Stock AS Stock, i.MeasurementUnit AS MeasurementUnit,
                                          i.Note AS Note, i.PredefinedStock AS PredefinedStock, i.CategoryId AS CategoryId, i.StorageId AS StorageId, i.ImagePath AS ImagePath, i.Tags AS Tags, i.PredefinedQuantity AS PredefinedQuantity
                                   FROM Item as i
                                   INNER JOIN Storage AS s On s.StorageId == i.StorageId
                                   WHERE s.StorageId = {currentStorageId} AND ((";
                // Values are added in the same order as the ? placeholders are appended, which is
                // how they bind by position.
                List<object> parameters = new List<object>();

                foreach (string s in keyboardSearchByFields.Where(k => !k.Contains("Custom_")))
                {
                    if (s == "Name")
                    {
                        for (int n = 0; n < searchText.Length; n++)
                        {
                            string ss = searchText[n];
                            query += "i.Name like ?";
                            // Wrapping the word in % makes LIKE a substring match, so "red"
                            // matches a name "Dark red box".
                            parameters.Add($"%{ss}%");

                            // The end of the word list is detected by position.
                            if (n == searchText.Length - 1)
                            {
                                query += ")";
                            }
                            else
                            {
                                query += " AND ";
                            }
                        }
                    }
                    else if (s == "Barcode")
                    {
                        for (int n = 0; n < searchText.Length; n++)
                        {
                            string ss = searchText[n];
                            query += "i.Barcode like ?";
                            parameters.Add($"%{ss}%");

                            if (PreferencesHelpers.GetUseWildcardCharacterBarcode())
                            {
                                // With the wildcard option on, the comparison is reversed. The
                                // stored barcode acts as the LIKE pattern and the raw word is the
                                // value, so a stored "123%" matches the word "12345". That adds a
                                // second placeholder, bound to the unwrapped word.
                                query += " OR ? LIKE i.Barcode";
                                parameters.Add(ss);
                            }

                            if (n == searchText.Length - 1)
                            {
                                query += ")";
                            }
                            else
                            {
                                query += " AND ";
                            }
                        }
                    }
                    else if (s == "Code")
                    {
                        for (int n = 0; n < searchText.Length; n++)
                        {
                            string ss = searchText[n];
                            query += "i.Code like ?";
                            parameters.Add($"%{ss}%");

                            if (n == searchText.Length - 1)
                            {
                                query += ")";
                            }
                            else
                            {
                                query += " AND ";
                            }
                        }
                    }

                    // Chooses between opening the next OR group and closing the outer parenthesis.
                    // Example with fields Name,Code and words "red","box": ((i.Name like ? AND
                    // i.Name like ?) OR (i.Code like ? AND i.Code like ?)), bound to %red%, %box%,
                    // %red%, %box%.
                    if (s != keyboardSearchByFields.Where(k => !k.Contains("Custom_")).LastOrDefault())
                    {
                        query += " OR (";
                    }
                    else
                    {
                        query += ")";
                    }
                }

                List<Item> items = new List<Item>();

                // The built-in query runs only when at least one non-custom field is configured.
                // Otherwise the SQL would end at the open "((", and items stays empty for the
                // custom pass.
                if (keyboardSearchByFields.Where(k => !k.Contains("Custom_")).Count() > 0)
                {
                    items = await connection.QueryAsync<Item>(query, parameters.ToArray()).ConfigureAwait(false);
                }

                // Custom fields are searched only while the built-in hits are below the limit.
                // With a limit of 20 and 20 built-in hits, no custom query runs.
                if (items.Count < PreferencesHelpers.GetNumberOfResultsOnSearch())
                {
                    foreach (string s in keyboardSearchByFields.Where(k => k.Contains("Custom_")))
                    {
                        // The field id is the text after the last underscore, so "Custom_3" gives
                        // "3", which is bound as a string parameter.
                        var customFieldId = s.Split('_').LastOrDefault();
                        // This query is limited to the current storage.
                        string queryCustomFields = @"SELECT * FROM Item AS i INNER JOIN ItemCustomField AS icf ON icf.ItemId == i.ItemId WHERE icf.CustomFieldId == ? AND i.StorageId == ? AND ";
                        // The placeholder order is field id, then storage id, then one %word% per
                        // search word, matching how the values are added here.
                        List<object> customParameters = new List<object> { customFieldId, currentStorageId };

                        for (int n = 0; n < searchText.Length; n++)
                        {
                            string ss = searchText[n];
                            // Only the words are ANDed here, with no closing parenthesis to track.
                            // An item matches when its value for this field contains every word.
                            queryCustomFields += "icf.Value like ?";
                            customParameters.Add($"%{ss}%");

                            if (n != searchText.Length - 1)
                            {
                                queryCustomFields += " AND ";
                            }
                        }

                        var itemsCustom = await connection.QueryAsync<Item>(queryCustomFields, customParameters.ToArray()).ConfigureAwait(false);

                        foreach (Item item in itemsCustom)
                        {
                            // An item already found through a built-in field or an earlier custom
                            // field is skipped, so the merged list holds each ItemId once.
                            if (items.Where(i => i.ItemId == item.ItemId).FirstOrDefault() == null)
                            {
                                items.Add(item);
                            }
                        }

                        // Stops querying further custom fields once the limit is reached. The Take
                        // below still trims any overshoot from the last field.
                        if (items.Count >= PreferencesHelpers.GetNumberOfResultsOnSearch())
                            break;
                    }
                }

                response.ResponseType = ResponseType.Success;
                // For example, 25 merged hits with a limit of 20 return the first 20, with
                // built-in matches ahead of custom ones.
                response.ResponseObject = items.Take(PreferencesHelpers.GetNumberOfResultsOnSearch()).ToList();
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Returns ItemFull rows for the current storage, sorted by name, with the category name
        /// joined in. The LEFT OUTER JOIN keeps items that have no matching category, and their
        /// Category is then null.
        /// </summary>
        public async Task<ServiceResponse> GetFullItems()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                int currentStorageId = PreferencesHelpers.GetCurrentStorage();
                var query = @"SELECT i.ItemId AS ItemId, i.Name AS Name, i.Barcode AS Barcode, i.Code AS Code, i.Price AS Price, i.Stock AS Stock, i.MeasurementUnit AS MeasurementUnit,
                                     i.Note AS Note, i.ImagePath AS ImagePath, i.CategoryId AS CategoryId, c.Name AS Category, i.Tags AS Tags, i.PredefinedQuantity AS PredefinedQuantity
                              FROM Item AS i
                              LEFT OUTER JOIN Category AS c ON c.CategoryId == i.CategoryId
                              INNER JOIN Storage AS s ON s.StorageId == i.StorageId
                              WHERE s.StorageId = ?
                              ORDER by i.Name";
                List<ItemFull> items = await connection.QueryAsync<ItemFull>(query, currentStorageId).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = items;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Removes the item's custom-field rows before the item itself, so no ItemCustomField rows
        /// are left referring to the removed ItemId.
        /// </summary>
        public async Task<ServiceResponse> DeleteItem(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                string queryCustomFields = $@"DELETE FROM ItemCustomField
                                               WHERE ItemId = {id}";
                await connection.ExecuteAsync(queryCustomFields).ConfigureAwait(false);

                // The item is loaded first because DeleteAsync works from an object and its
                // primary key rather than from a bare id.
                var item = await connection.Table<Item>().Where(i => i.ItemId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                await connection.DeleteAsync(item).ConfigureAwait(false);

                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// A null storageId falls back to the storage selected in preferences. Passing an id clears
        /// another storage instead.
        /// </summary>
        public async Task<ServiceResponse> DeleteAllItemsInStorage(int? storageId = null)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                if (storageId == null)
                    storageId = PreferencesHelpers.GetCurrentStorage();

                // The subquery collects the storage's item ids from Item, so it must run before
                // the Item delete below. Run afterwards, it would find no ids and would leave the
                // custom-field rows behind.
                string queryCustomFields = $@"DELETE FROM ItemCustomField
                                               WHERE ItemId IN
                                               (SELECT ItemId FROM Item
                                                WHERE StorageId = {storageId})";
                await connection.ExecuteAsync(queryCustomFields).ConfigureAwait(false);

                string queryItems = $@"DELETE FROM Item
                                    WHERE StorageId = {storageId}";
                await connection.ExecuteAsync(queryItems).ConfigureAwait(false);

                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        public async Task<ServiceResponse> GetItemsCount()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                int currentStorageId = PreferencesHelpers.GetCurrentStorage();
                // The count is done by SQL in the current storage only, and the int is placed in
                // ResponseObject.
                var count = await connection.Table<Item>().Where(i => i.StorageId == currentStorageId).CountAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = count;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// The item is inserted as given and StorageId is not set here. The storage-scoped reads in
        /// this class find it only if the caller has filled that in.
        /// </summary>
        public async Task<ServiceResponse> InsertItem(Item item)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.InsertAsync(item).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// UpdateAsync matches the row by the item's primary key. Custom-field values are left
        /// untouched.
        /// </summary>
        public async Task<ServiceResponse> UpdateItem(Item item)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.UpdateAsync(item).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Plain Item rows for the current storage, with no category name and no ORDER BY.
        /// GetFullItems gives the joined, name-sorted form.
        /// </summary>
        public async Task<ServiceResponse> GetAllItems()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                int currentStorageId = PreferencesHelpers.GetCurrentStorage();
                var items = await connection.Table<Item>().Where(i => i.StorageId == currentStorageId).ToListAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = items;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Scanner lookup treats the text as one exact value rather than words. It tries the
        /// configured built-in fields in list order and stops at the first field that yields an
        /// item. Only if none does, it tries the custom fields the same way. ResponseObject is that
        /// single Item, or null.
        /// </summary>
        public async Task<ServiceResponse> GetItemByScanner(string searchText)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                int currentStorageId = PreferencesHelpers.GetCurrentStorage();

                // With trimming on, a scan of "000123" is compared as "123" in every query below.
                if (PreferencesHelpers.GetTrimLeadingZeros())
                    searchText = searchText.TrimStart('0');

                string useCustomField = PreferencesHelpers.GetScannerSearchByFields();
                var scannerSearchByFields = useCustomField.Split(',').ToList();

                // Unlike GetItems, this prefix ends with AND and no parenthesis, and each field
                // branch appends its own complete condition.
                string queryMain = $@"SELECT i.ItemId AS ItemId, i.Name AS Name, i.Barcode AS Barcode, i.Code AS Code, i.Price AS Price, i.Stock AS Stock, i.MeasurementUnit AS MeasurementUnit,
                                          i.Note AS Note, i.PredefinedStock AS PredefinedStock, i.CategoryId AS CategoryId, i.StorageId AS StorageId, i.ImagePath AS ImagePath, i.Tags AS Tags, i.PredefinedQuantity AS PredefinedQuantity
                                   FROM Item as i
                                   INNER JOIN Storage AS s On s.StorageId == i.StorageId
                                   WHERE s.StorageId = {currentStorageId} AND ";

                List<Item> items = new List<Item>();
                foreach (string s in scannerSearchByFields.Where(s => !s.Contains("Custom_")))
                {
                    if (s == "Barcode")
                    {
                        // The parentheses keep the optional OR inside the storage filter, giving
                        // WHERE s.StorageId = 5 AND (i.Barcode == ? OR ? LIKE i.Barcode).
                        string query = queryMain + "(i.Barcode == ?";
                        List<object> parameters = new List<object> { searchText };

                        if (PreferencesHelpers.GetUseWildcardCharacterBarcode())
                        {
                            query += " OR ? LIKE i.Barcode";
                            parameters.Add(searchText);
                        }

                        query += ")";

                        var queryBarcode = await connection.QueryAsync<Item>(query, parameters.ToArray()).ConfigureAwait(false);
                        // Takes one row only. The inner break leaves after the first add, and the
                        // outer break below skips the remaining fields.
                        foreach (Item item in queryBarcode)
                        {
                            if (items.Where(i => i.ItemId == item.ItemId).FirstOrDefault() == null)
                            {
                                items.Add(item);
                                break;
                            }
                        }
                        if (items.Count > 0)
                            break;
                    }
                    else if (s == "Code")
                    {
                        // Code allows only an exact match, with no wildcard option, so no
                        // parentheses are needed.
                        string query = queryMain + "i.Code == ?";
                        var queryCode = await connection.QueryAsync<Item>(query, searchText).ConfigureAwait(false);
                        foreach (Item item in queryCode)
                        {
                            if (items.Where(i => i.ItemId == item.ItemId).FirstOrDefault() == null)
                            {
                                items.Add(item);
                                break;
                            }
                        }
                        if (items.Count > 0)
                            break;
                    }
                }

                if (items.Count == 0)
                {
                    foreach (string s in scannerSearchByFields.Where(s => s.Contains("Custom_")))
                    {
                        var customFieldId = s.Split('_').LastOrDefault();
                        // The custom-field match is limited to the current storage.
                        string queryCustomFields = @"SELECT * FROM Item AS i INNER JOIN ItemCustomField AS icf ON icf.ItemId == i.ItemId WHERE icf.CustomFieldId == ? AND icf.Value == ? AND i.StorageId == ?";
                        // The custom value must equal the scanned text exactly, for this field id
                        // within the current storage.
                        var itemsCustom = await connection.QueryAsync<Item>(queryCustomFields, customFieldId, searchText, currentStorageId).ConfigureAwait(false);
                        foreach (Item item in itemsCustom)
                        {
                            if (items.Where(i => i.ItemId == item.ItemId).FirstOrDefault() == null)
                            {
                                items.Add(item);
                                break;
                            }
                        }
                        if (items.Count > 0)
                            break;
                    }
                }

                response.ResponseType = ResponseType.Success;
                // When nothing matched, FirstOrDefault gives null and the response is still
                // Success.
                response.ResponseObject = items.FirstOrDefault();
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        /// <summary>
        /// Not filtered by storage: returns the items of every storage whose ImagePath is neither
        /// null nor empty.
        /// </summary>
        public async Task<ServiceResponse> GetItemsWithImage()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var items = await connection.Table<Item>().Where(i => !string.IsNullOrEmpty(i.ImagePath)).ToListAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = items;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
    }
}
