/*
 * Implements ICustomFieldsService with members that do no work. All 23 of them throw
 * System.NotImplementedException as their only statement. Because nothing is caught here, a caller
 * gets the raw exception rather than a ServiceResponse with ResponseType.Error, the way the SQLite
 * services report failures.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.ZalterexApiServices
{
    /// <summary>
    /// Keeps no state, so the order of calls makes no difference: every member fails the same way.
    /// </summary>
    public class ZalterexApiCustomFieldsService : ICustomFieldsService
    {
        public Task<ServiceResponse> GetCustomFields(CustomFieldFor customFieldFor)
        {
            // Not an async method, so the throw happens synchronously during the call. The
            // exception reaches the caller before any Task could be awaited.
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItemCustomFields(int itemId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetListCustomFields(int listId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetListCustomField(int listId, int customFieldId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertListCustomField(ListCustomField listCustomField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateListCustomField(ListCustomField listCustomField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetListItemCustomFields(int listItemId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItemCustomField(int itemId, int customFieldId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The passed ItemCustomField is neither read nor stored. The same holds for every insert
        /// and update member in this class.
        /// </summary>
        public Task<ServiceResponse> InsertItemCustomField(ItemCustomField itemCustomField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateItemCustomField(ItemCustomField itemCustomField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetListItemCustomField(int listItemId, int customFieldId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertListItemCustomField(ListItemCustomField listItemCustomField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateListItemCustomField(ListItemCustomField listItemCustomField)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The parameterless overload behaves like the filtered one: no query is made, only the
        /// exception.
        /// </summary>
        public Task<ServiceResponse> GetCustomFields()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> DeleteCustomField(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertCustomField(CustomField customField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateCustomField(CustomField customField)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCustomField(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCustomField(string name)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetAllItemCustomFields()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetAllListItemCustomFields(int listId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> FillListItemCustomFieldsFromItemCustomFields(int listItemId, int itemId)
        {
            // Neither id is read before the throw, so valid and invalid ids give the identical
            // NotImplementedException.
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetAllListCustomFields()
        {
            // Like the rest, it returns no list, not even an empty one.
            throw new System.NotImplementedException();
        }
    }
}
