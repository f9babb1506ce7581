/*
 * Provides SQLite-backed reads and writes for List rows, their ListItem rows and the related
 * custom-field tables. Each method obtains a connection from GetDatabaseConnection, runs one or
 * more queries, and reports the outcome in a new ServiceResponse: ResponseType is Success or
 * Error, and ResponseObject carries any data read. Any exception is caught inside the method,
 * shown to the user through the IDialogService alert, and turned into an Error response rather
 * than rethrown. GetLists and GetListsCount are limited to the storage id held in preferences,
 * while most other lookups go by id across all storages. The delete methods remove dependent rows
 * before the List rows, and two methods use SQLite's sqlite_sequence entry for the List table.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Helpers.Classes;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileInventory.ViewModels;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Holds no state of its own; every method gets its connection from the base class on each
    /// call, so methods can be called in any order.
    /// </summary>
    public class SQLiteListsService : SQLiteBaseDatabase, IListsService
    {
        /// <summary>
        /// Returns a List&lt;List&gt; of the current storage's lists, highest ListId first. A
        /// storage with no lists yields an empty collection and still reports Success.
        /// </summary>
        public async Task<ServiceResponse> GetLists()
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                // ConfigureAwait(false) lets the rest of the method, including the alert in the
                // catch block, resume on a thread other than the caller's context.
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                // The storage id is read from preferences on each call, so switching the current
                // storage changes what the next call returns.
                var currentStorageId = PreferencesHelpers.GetCurrentStorage();

                var lists = await db.Table<List>()
                                    .Where(l => l.StorageId == currentStorageId)
                                    .OrderByDescending(l => l.ListId)
                                    .ToListAsync()
                                    .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = lists;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                // The alert text is the reflected declaring type, a line break and the exception
                // message. The same catch block appears in every method, and the caller only sees
                // ResponseType Error with a null ResponseObject.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Looks up a list by its id in any storage. An unknown id still returns Success, with a
        /// null ResponseObject, so callers must test the object as well as the ResponseType.
        /// </summary>
        public async Task<ServiceResponse> GetList(int id)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var list = await db.Table<List>()
                                   .Where(l => l.ListId == id)
                                   .FirstOrDefaultAsync()
                                   .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = list;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Counts the ListItem rows whose ListId matches and returns the boxed int. The result is 0
        /// both for an empty list and for an id that has no List row.
        /// </summary>
        public async Task<ServiceResponse> GetListItemsCount(int listId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var count = await db.Table<ListItem>()
                                    .Where(ld => ld.ListId == listId)
                                    .CountAsync()
                                    .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = count;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Sets or clears the IsDeleted flag on one List row and keeps the row in the table. This
        /// differs from DeleteListForever, which removes the row.
        /// </summary>
        public async Task<ServiceResponse> ChangeListDeleteStatus(int id, bool isDeleted)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var lst = await db.Table<List>()
                                  .Where(l => l.ListId == id)
                                  .FirstOrDefaultAsync()
                                  .ConfigureAwait(false);

                // An unknown id gives Error without an alert. That lets a caller tell "no such
                // list" apart from an exception only by whether a dialog appeared.
                if (lst != null)
                {
                    lst.IsDeleted = isDeleted;
                    await db.UpdateAsync(lst).ConfigureAwait(false);
                    serviceResponse.ResponseType = ResponseType.Success;
                    return serviceResponse;
                }

                serviceResponse.ResponseType = ResponseType.Error;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Removes a list with its ListItem and ListCustomField rows. The children are deleted
        /// before the parent so that no rows remain pointing at a ListId that no longer exists.
        /// </summary>
        public async Task<ServiceResponse> DeleteListForever(int id)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                var list = await connection.Table<List>()
                                           .Where(l => l.ListId == id)
                                           .FirstOrDefaultAsync()
                                           .ConfigureAwait(false);

                // Both child deletes filter on the ListId of the list loaded above, so that lookup
                // must find a row before they can run.
                await connection.Table<ListItem>()
                                .Where(ld => ld.ListId == list.ListId)
                                .DeleteAsync()
                                .ConfigureAwait(false);

                await connection.Table<ListCustomField>()
                                .Where(lcf => lcf.ListId == list.ListId)
                                .DeleteAsync()
                                .ConfigureAwait(false);

                // The three deletes are separate statements with no transaction. If one throws,
                // the deletes before it have already taken effect.
                await connection.DeleteAsync(list).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Uses the same storage filter as GetLists, so the returned count equals the number of
        /// rows GetLists would return at that moment.
        /// </summary>
        public async Task<ServiceResponse> GetListsCount()
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var currentStorageId = PreferencesHelpers.GetCurrentStorage();

                int count = await db.Table<List>()
                                    .Where(l => l.StorageId == currentStorageId)
                                    .CountAsync()
                                    .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = count;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns the largest ListId across every storage, or 0 when the table is empty. For
        /// example, ids 3, 7 and 5 give 7.
        /// </summary>
        public async Task<ServiceResponse> GetMaxListId()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                var currentStorageId = PreferencesHelpers.GetCurrentStorage();

                var lists = await db.Table<List>().ToListAsync().ConfigureAwait(false);
                // The Count check is needed because Enumerable.Max throws on an empty sequence.
                // The whole table is loaded into memory and the maximum is taken there.
                int max = lists.Count > 0 ? lists.Max(l => l.ListId) : 0;

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = max;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Inserts the given List object as a new row. Whatever fields the caller set, including
        /// its storage id, are stored as they are.
        /// </summary>
        public async Task<ServiceResponse> InsertList(List list)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                await db.InsertAsync(list).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// UpdateAsync matches the row by the object's primary key and writes all of its mapped
        /// columns.
        /// </summary>
        public async Task<ServiceResponse> UpdateList(List list)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                await db.UpdateAsync(list).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns the raw ListItem rows of one list. There is no ORDER BY, so the order is
        /// whatever SQLite yields.
        /// </summary>
        public async Task<ServiceResponse> GetListItems(int listId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var listDetail = await db.Table<ListItem>()
                                         .Where(l => l.ListId == listId)
                                         .ToListAsync()
                                         .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listDetail;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Builds display rows for a list's items, newest ListItemId first. Each column alias
        /// matches a ListItemFull property so that QueryAsync can map it by name.
        /// </summary>
        public async Task<ServiceResponse> GetListItemsFull(int listId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                // The LEFT JOINs keep list items whose ItemId matches no Item row. For those rows
                // ImagePath, Stock and PredefinedQuantity come back null, Tags falls back to
                // li.ItemTags, and the category is found through li.ItemCategoryId via COALESCE.
                // Name, barcode, code, price, unit and note always come from the ListItem columns,
                // not from Item. The single ? is bound to listId.
                var query = @"SELECT li.ListItemId AS ListItemId, li.ItemName AS Name, li.ItemBarcode AS Barcode, li.ItemCode AS Code, li.ItemPrice AS Price, li.Quantity AS Quantity,
                                                 i.ImagePath AS ImagePath, c.Name AS Category, CASE WHEN i.Tags IS NOT NULL THEN i.Tags ELSE li.ItemTags END AS Tags,
                                                 li.ItemMeasurementUnit AS MeasurementUnit, li.ItemNote AS Note, i.Stock AS Stock, i.PredefinedQuantity AS PredefinedQuantity
                                          FROM ListItem AS li
                                          LEFT OUTER JOIN Item as i ON i.ItemId == li.ItemId
                                          LEFT OUTER JOIN Category AS c ON c.CategoryId == COALESCE(i.CategoryId, li.ItemCategoryId)
                                          WHERE li.ListId = ?
                                          ORDER by li.ListItemId DESC";

                var listItems = await db.QueryAsync<ListItemFull>(query, listId).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItems;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Both ids must match. A listItemId that belongs to another list gives Success with a null
        /// ResponseObject.
        /// </summary>
        public async Task<ServiceResponse> GetListItem(int listId, int listItemId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var listItem = await db.Table<ListItem>()
                                         .Where(li => li.ListItemId == listItemId && li.ListId == listId)
                                         .FirstOrDefaultAsync()
                                         .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItem;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Inserts the ListItem exactly as given, and Success carries no object.
        /// </summary>
        public async Task<ServiceResponse> InsertListItem(ListItem listItem)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                await db.InsertAsync(listItem).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Updates the ListItem row that has the same primary key, writing every mapped column from
        /// the object.
        /// </summary>
        public async Task<ServiceResponse> UpdateListItem(ListItem listItem)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                await db.UpdateAsync(listItem).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Deletes one list item together with its ListItemCustomField rows, removing the custom
        /// fields first.
        /// </summary>
        public async Task<ServiceResponse> DeleteListItem(int listId, int listItemId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // This delete filters only on ListItemId. It runs even when no ListItem row has
                // that pair of list and item ids.
                var query = @"DELETE FROM ListItemCustomField
                                                   WHERE ListItemId = ?";

                await connection.ExecuteAsync(query, listItemId).ConfigureAwait(false);

                // The ListItem delete needs both ids to match. If they do not, nothing is removed
                // and the method still reports Success.
                await connection.Table<ListItem>()
                                .Where(ld => ld.ListId == listId && ld.ListItemId == listItemId)
                                .DeleteAsync()
                                .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Counts the List rows whose id is in listIds and whose IsExported is true. Rows are
        /// counted rather than ids, so duplicates in listIds add nothing. For example, ids {1, 2,
        /// 2, 9}, with lists 1 and 2 exported and no list 9, give 2.
        /// </summary>
        public async Task<ServiceResponse> CountExportedLists(List<int> listIds)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var count = 0;
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                count = await db.Table<List>().Where(l => listIds.Contains(l.ListId) && l.IsExported).CountAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = count;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Does the same join as GetListItemsFull, limited to one item. The query does not select
        /// PredefinedQuantity, so that property keeps its default value in the returned object.
        /// </summary>
        public async Task<ServiceResponse> GetListItemFull(int listId, int listItemId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var query = @"SELECT li.ListItemId AS ListItemId, li.ItemName AS Name, li.ItemBarcode AS Barcode, li.ItemCode AS Code, li.ItemPrice AS Price, li.Quantity AS Quantity,
                                                 i.ImagePath AS ImagePath, c.Name AS Category, CASE WHEN i.Tags IS NOT NULL THEN i.Tags ELSE li.ItemTags END AS Tags,
                                                 li.ItemMeasurementUnit AS MeasurementUnit, li.ItemNote AS Note, i.Stock AS Stock
                                          FROM ListItem AS li
                                          LEFT OUTER JOIN Item as i ON i.ItemId == li.ItemId
                                          LEFT OUTER JOIN Category AS c ON c.CategoryId == COALESCE(i.CategoryId, li.ItemCategoryId)
                                          WHERE li.ListId = ? AND li.ListItemId = ?";

                // FirstOrDefault gives null when no row matches, and the response is still
                // Success.
                var listItems = (await db.QueryAsync<ListItemFull>(query, listId, listItemId).ConfigureAwait(false)).FirstOrDefault();

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItems;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Finds the list's entry for a given catalog ItemId. If several ListItem rows match, there
        /// is no ORDER BY, so which one is returned is not fixed.
        /// </summary>
        public async Task<ServiceResponse> GetListItemByItemId(int listId, int itemId)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var listItem = await db.Table<ListItem>()
                                       .Where(li => li.ItemId == itemId && li.ListId == listId)
                                       .FirstOrDefaultAsync()
                                       .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItem;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Deletes every list in a storage together with its ListCustomField and ListItem rows,
        /// using three raw SQL statements that run in order.
        /// </summary>
        public async Task<ServiceResponse> DeleteAllListsInStorage(int storageId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The two child deletes find their ListIds through a subquery on List. They must
                // therefore run while the storage's List rows still exist, which is why the List
                // delete comes last.
                var query = @"DELETE FROM ListCustomField
                                               WHERE ListId IN
                                               (SELECT ListId FROM List
                                                WHERE StorageId = ?)";

                await connection.ExecuteAsync(query, storageId).ConfigureAwait(false);

                var query1 = @"DELETE FROM ListItem
                                        WHERE ListId IN
                                        (SELECT ListId FROM List
                                         WHERE StorageId = ?)";

                await connection.ExecuteAsync(query1, storageId).ConfigureAwait(false);

                var query2 = @"DELETE FROM List
                                    WHERE StorageId = ?";


                await connection.ExecuteAsync(query2, storageId).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Runs a cleanup once the List table is empty in every storage. If any list remains
        /// anywhere, nothing changes and the method returns Success.
        /// </summary>
        public async Task<ServiceResponse> CheckListsCountOnDelete()
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                var listsCount = await connection.Table<List>()
                                                 .CountAsync()
                                                 .ConfigureAwait(false);

                if (listsCount == 0)
                {
                    // sqlite_sequence stores the highest id issued for an AUTOINCREMENT table.
                    // Removing the List entry lets the next inserted list start numbering again
                    // from 1 in an empty table.
                    var query = $@"DELETE FROM sqlite_sequence WHERE name = 'List'";
                    await connection.ExecuteAsync(query).ConfigureAwait(false);

                    // Any remaining ListItem and ListItemCustomField rows are cleared because no
                    // list is left to own them. The counts only skip the delete call when a table
                    // is already empty.
                    if (await connection.Table<ListItem>().CountAsync().ConfigureAwait(false) > 0)
                    {
                        await connection.DeleteAllAsync<ListItem>().ConfigureAwait(false);
                    }

                    if (await connection.Table<ListItemCustomField>().CountAsync().ConfigureAwait(false) > 0)
                    {
                        await connection.DeleteAllAsync<ListItemCustomField>().ConfigureAwait(false);
                    }
                }

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns the last List id handed out by SQLite's AUTOINCREMENT counter, or 0 when there
        /// is no counter row. That is the case before any insert or after CheckListsCountOnDelete
        /// has reset it.
        /// </summary>
        public async Task<ServiceResponse> GetLastListIdInSystem()
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                // This differs from GetMaxListId because the sequence remembers deleted ids. For
                // example, after lists 1 to 5 are created and list 5 is deleted, GetMaxListId
                // returns 4 and this method returns 5.
                var query = $@"SELECT * FROM sqlite_sequence WHERE name = 'List'";

                var lastId = await db.QueryAsync<SQLiteSequence>(query).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                // FirstOrDefault runs twice on the same in-memory result, so both calls see the
                // same row.
                serviceResponse.ResponseObject = lastId.FirstOrDefault() != null ? lastId.FirstOrDefault().seq : 0;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Finds the list's first ListItem whose stored ItemBarcode equals the given string
        /// exactly. It does not consult the Item table, so the barcode saved on the list item is
        /// what must match.
        /// </summary>
        public async Task<ServiceResponse> GetListItemByBarcode(int listId, string barcode)
        {
            var serviceResponse = new ServiceResponse();

            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);

                var listItem = await db.Table<ListItem>()
                                       .Where(li => li.ItemBarcode == barcode && li.ListId == listId)
                                       .FirstOrDefaultAsync()
                                       .ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItem;

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, $"{MethodBase.GetCurrentMethod().DeclaringType}{Environment.NewLine}{ex.Message}", AppResources.OK);
                return serviceResponse;
            }
        }
    }
}
