/*
 * Reads and writes custom field definitions, and the values stored for them on items, lists and
 * list items, in a local SQLite database through the sqlite-net async connection. Every public
 * method follows one shape: get the connection from the base class, run one query or write, and
 * wrap the outcome in a ServiceResponse. On success ResponseType is Success and ResponseObject
 * holds any rows read. No exception leaves these methods: each catch shows an alert through the
 * dialog service and returns an Error response instead. CustomField rows are the definitions, and
 * the ItemCustomField, ListCustomField and ListItemCustomField tables link them to owners by
 * CustomFieldId, so deleting a definition clears those three tables first.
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

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Implements the custom-field contract on the connection supplied by SQLiteBaseDatabase. It
    /// declares no fields of its own and asks the base class for the connection on every call, so
    /// no state is carried between calls.
    /// </summary>
    public class SQLiteCustomFieldsService : SQLiteBaseDatabase, ICustomFieldsService
    {
        /// <summary>
        /// Returns every CustomField definition as a list, highest CustomFieldId first; for ids 1,
        /// 3 and 2 the list comes back as 3, 2, 1. An empty table yields an empty list with
        /// Success, not an Error.
        /// </summary>
        public async Task<ServiceResponse> GetCustomFields()
        {
            var serviceResponse = new ServiceResponse();
            // The try covers getting the connection as well as the query, so a failure in either
            // ends in the catch below instead of reaching the caller.
            try
            {
                // ConfigureAwait(false) lets the rest of the method resume on any thread rather
                // than the calling context.
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // sqlite-net translates OrderByDescending into an ORDER BY ... DESC clause, so
                // SQLite does the sorting and the whole result is materialized before returning.
                var customFields = await connection.Table<CustomField>().OrderByDescending(l => l.CustomFieldId).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = customFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                // On failure ResponseObject is not assigned here, so callers must check
                // ResponseType before casting it. The alert puts the declaring type name, obtained
                // by reflection on the running method, and the exception message on separate lines
                // under localized title and button text.
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Filters definitions by the CustomFieldFor value they target. Unlike the parameterless
        /// overload no ordering is applied, so rows come back in whatever order SQLite returns
        /// them.
        /// </summary>
        public async Task<ServiceResponse> GetCustomFields(CustomFieldFor customFieldFor)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // sqlite-net compares the enum against the value stored in the column, so the
                // filter runs in SQL rather than in memory.
                var customFields = await connection.Table<CustomField>().Where(c => c.CustomFieldFor == customFieldFor).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = customFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns all ItemCustomField rows for one item as a list, one per value stored on that
        /// item. An itemId with no rows gives an empty list with Success.
        /// </summary>
        public async Task<ServiceResponse> GetItemCustomFields(int itemId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var itemCustomFields = await connection.Table<ItemCustomField>().Where(i => i.ItemId == itemId).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = itemCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Same pattern as GetItemCustomFields, applied to ListCustomField rows keyed by ListId.
        /// </summary>
        public async Task<ServiceResponse> GetListCustomFields(int listId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var listCustomFields = await connection.Table<ListCustomField>().Where(l => l.ListId == listId).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Looks up the value of one field on one list. When no row exists the response is still
        /// Success, with a null ResponseObject, which lets a caller choose between
        /// InsertListCustomField and UpdateListCustomField.
        /// </summary>
        public async Task<ServiceResponse> GetListCustomField(int listId, int customFieldId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // FirstOrDefaultAsync limits the query to one row, so if several rows share the
                // ListId and CustomFieldId pair, only the first one SQLite returns is seen.
                var listCustomField = await connection.Table<ListCustomField>().Where(c => c.ListId == listId && c.CustomFieldId == customFieldId).FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listCustomField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Inserts the link row from the object's mapped columns. If the model declares an
        /// auto-increment primary key, sqlite-net writes the new key back onto the passed object,
        /// which is the only way a caller learns it, since no object is returned.
        /// </summary>
        public async Task<ServiceResponse> InsertListCustomField(ListCustomField listCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.InsertAsync(listCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Writes every mapped column of the object to the row whose primary key matches. The row
        /// count sqlite-net returns is discarded, so an object whose key matches no row still
        /// yields Success.
        /// </summary>
        public async Task<ServiceResponse> UpdateListCustomField(ListCustomField listCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.UpdateAsync(listCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns every ListItemCustomField row for one list item; GetAllListItemCustomFields
        /// covers all items of a list at once.
        /// </summary>
        public async Task<ServiceResponse> GetListItemCustomFields(int listItemId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var listItemCustomFields = await connection.Table<ListItemCustomField>().Where(l => l.ListItemId == listItemId).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItemCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Single-value lookup for one field on one item. ResponseObject is null, with Success,
        /// when the item has no value for that field yet.
        /// </summary>
        public async Task<ServiceResponse> GetItemCustomField(int itemId, int customFieldId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var itemCustomField = await connection.Table<ItemCustomField>().Where(c => c.ItemId == itemId && c.CustomFieldId == customFieldId).FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = itemCustomField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// No check for an existing row with the same ItemId and CustomFieldId is made here, so
        /// callers pair it with GetItemCustomField to decide between insert and update.
        /// </summary>
        public async Task<ServiceResponse> InsertItemCustomField(ItemCustomField itemCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.InsertAsync(itemCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Updates by primary key, so the object must carry the key read back from
        /// GetItemCustomField or set by an earlier insert. A freshly built object with an unset key
        /// matches no row unless one happens to have that key value.
        /// </summary>
        public async Task<ServiceResponse> UpdateItemCustomField(ItemCustomField itemCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.UpdateAsync(itemCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Same lookup pattern as GetListCustomField, keyed by ListItemId and CustomFieldId, with
        /// null and Success when absent.
        /// </summary>
        public async Task<ServiceResponse> GetListItemCustomField(int listItemId, int customFieldId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var listItemCustomField = await connection.Table<ListItemCustomField>().Where(c => c.ListItemId == listItemId && c.CustomFieldId == customFieldId).FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItemCustomField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Inserts one list-item value as given, with no duplicate check for the ListItemId and
        /// CustomFieldId pair.
        /// </summary>
        public async Task<ServiceResponse> InsertListItemCustomField(ListItemCustomField listItemCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.InsertAsync(listItemCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Updates by primary key like the other update methods; a key that matches no row changes
        /// nothing and still reports Success.
        /// </summary>
        public async Task<ServiceResponse> UpdateListItemCustomField(ListItemCustomField listItemCustomField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.UpdateAsync(listItemCustomField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Removes a field definition together with every value stored for it on items, lists and
        /// list items. The three link tables are cleared before the definition row, so no value row
        /// is left pointing at a CustomFieldId that no longer exists. Each statement runs on its
        /// own, with no transaction here, so an exception partway leaves the earlier deletions in
        /// place and returns Error.
        /// </summary>
        public async Task<ServiceResponse> DeleteCustomField(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // Table<T>().Where(...).DeleteAsync() issues one DELETE with the translated WHERE
                // clause, removing all matching rows without loading them. Zero matches is not an
                // error.
                await connection.Table<ItemCustomField>().Where(icf => icf.CustomFieldId == id).DeleteAsync().ConfigureAwait(false);
                await connection.Table<ListCustomField>().Where(lcf => lcf.CustomFieldId == id).DeleteAsync().ConfigureAwait(false);
                await connection.Table<ListItemCustomField>().Where(licf => licf.CustomFieldId == id).DeleteAsync().ConfigureAwait(false);
                // The definition is first read back by id, and the loaded object is handed to
                // DeleteAsync, which deletes by that object's primary key.
                await connection.DeleteAsync(await connection.Table<CustomField>().Where(c => c.CustomFieldId == id).FirstOrDefaultAsync().ConfigureAwait(false)).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Adds a new definition. No object is returned, so any generated id is read from the
        /// passed instance after the await.
        /// </summary>
        public async Task<ServiceResponse> InsertCustomField(CustomField customField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.InsertAsync(customField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Overwrites the definition whose primary key matches the object, with all mapped columns
        /// taken from the object.
        /// </summary>
        public async Task<ServiceResponse> UpdateCustomField(CustomField customField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.UpdateAsync(customField).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Fetches one definition by id; an unknown id gives Success with a null ResponseObject.
        /// </summary>
        public async Task<ServiceResponse> GetCustomField(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var customField = await connection.Table<CustomField>().Where(c => c.CustomFieldId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = customField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Finds a definition by a Name equality translated to SQL. When several definitions share
        /// a name, only the first row SQLite returns is used; no match gives null with Success.
        /// </summary>
        public async Task<ServiceResponse> GetCustomField(string name)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var customField = await connection.Table<CustomField>().Where(c => c.Name == name).FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = customField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns every item field value whose item belongs to the storage id read from
        /// preferences, for all such items in one query.
        /// </summary>
        public async Task<ServiceResponse> GetAllItemCustomFields()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var currentStorage = PreferencesHelpers.GetCurrentStorage();
                // The join to Item serves only to reach StorageId. sqlite-net maps result columns
                // onto ItemCustomField properties by name, so Item columns that match no property
                // do not appear on the returned objects.
                var query = $@"SELECT * FROM ItemCustomField AS icf
                               INNER JOIN Item AS i ON i.ItemId = icf.ItemId
                               WHERE i.StorageId = {currentStorage}";
                // QueryAsync runs the SQL text as built, with no bound parameters, and reads each
                // row into a new ItemCustomField.
                var listItemCustomFields = await connection.QueryAsync<ItemCustomField>(query).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItemCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns the values of all custom fields on all items of one list, restricted to lists in
        /// the current storage. A listId belonging to another storage yields an empty list rather
        /// than an error.
        /// </summary>
        public async Task<ServiceResponse> GetAllListItemCustomFields(int listId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var currentStorage = PreferencesHelpers.GetCurrentStorage();
                // The two joins walk from each value row to its list item and then to that item's
                // list, so both the StorageId and ListId filters apply to the owning list. For
                // listId 4 and storage 1, only values on list items of list 4 come back, and only
                // if list 4 has StorageId 1.
                var query = $@"SELECT * FROM ListItemCustomField AS licf
                               INNER JOIN ListItem AS li ON li.ListItemId = licf.ListItemId
                               INNER JOIN List AS l ON l.ListId = li.ListId
                               WHERE l.StorageId = {currentStorage} AND l.ListId = {listId}";
                var listItemCustomFields = await connection.QueryAsync<ListItemCustomField>(query).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItemCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Copies every field value of an item onto a list item in a single INSERT ... SELECT, then
        /// reads back all values now held by the list item.
        /// </summary>
        public async Task<ServiceResponse> FillListItemCustomFieldsFromItemCustomFields(int listItemId, int itemId)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var currentStorage = PreferencesHelpers.GetCurrentStorage();
                // For itemId 7 holding values for fields 2 and 5, the SELECT yields two rows, each
                // with the given listItemId, the source CustomFieldId and the same Value, and both
                // are inserted in one statement. An item with no values inserts nothing.
                var query = $@"INSERT INTO ListItemCustomField (ListItemId, CustomFieldId, Value)
                               SELECT {listItemId}, CustomFieldId, Value FROM ItemCustomField AS icf
                               WHERE icf.ItemId = {itemId}";
                // ExecuteAsync returns the number of inserted rows, which is not used; the
                // read-back below reports the result instead.
                await connection.ExecuteAsync(query).ConfigureAwait(false);
                // The read-back returns every row for the list item, including any that existed
                // before this call, not only the ones just copied.
                var listItemCustomFields = await connection.Table<ListItemCustomField>().Where(l => l.ListItemId == listItemId).ToListAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listItemCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns all list-level field values for lists in the current storage, joining to List
        /// only to filter on StorageId.
        /// </summary>
        public async Task<ServiceResponse> GetAllListCustomFields()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var currentStorage = PreferencesHelpers.GetCurrentStorage();
                var query = $@"SELECT * FROM ListCustomField AS lcf
                               INNER JOIN List AS l ON l.ListId = lcf.ListId
                               WHERE l.StorageId = {currentStorage}";
                // As in the item query, columns from List that match no ListCustomField property
                // are not carried onto the returned objects.
                var listCustomFields = await connection.QueryAsync<ListCustomField>(query).ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = listCustomFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }
    }
}
