/*
 * Declares asynchronous operations on CustomField definitions and on three kinds of attached
 * records: ItemCustomField, ListCustomField and ListItemCustomField. Each kind has a plural read
 * by owner id, a single read keyed by owner id plus customFieldId, and insert and update. The
 * result of every call travels in a ServiceResponse rather than as a typed return value.
 * FillListItemCustomFieldsFromItemCustomFields is the only member that takes ids of two different
 * owners.
 */
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface ICustomFieldsService
    {
        Task<ServiceResponse> GetCustomFields();
        Task<ServiceResponse> GetCustomFields(CustomFieldFor customFieldFor);
        Task<ServiceResponse> GetItemCustomFields(int itemId);
        Task<ServiceResponse> GetListCustomFields(int listId);
        /// <summary>
        /// A single attached record is addressed by the pair of owner id and customFieldId, not by
        /// an id of its own. The same pattern is used for items and list items below.
        /// </summary>
        Task<ServiceResponse> GetListCustomField(int listId, int customFieldId);
        Task<ServiceResponse> InsertListCustomField(ListCustomField listCustomField);
        Task<ServiceResponse> UpdateListCustomField(ListCustomField listCustomField);
        Task<ServiceResponse> GetListItemCustomFields(int listItemId);
        Task<ServiceResponse> GetItemCustomField(int itemId, int customFieldId);
        Task<ServiceResponse> InsertItemCustomField(ItemCustomField itemCustomField);
        Task<ServiceResponse> UpdateItemCustomField(ItemCustomField itemCustomField);
        Task<ServiceResponse> GetListItemCustomField(int listItemId, int customFieldId);
        Task<ServiceResponse> InsertListItemCustomField(ListItemCustomField listItemCustomField);
        Task<ServiceResponse> UpdateListItemCustomField(ListItemCustomField listItemCustomField);
        Task<ServiceResponse> DeleteCustomField(int id);
        Task<ServiceResponse> InsertCustomField(CustomField customField);
        Task<ServiceResponse> UpdateCustomField(CustomField customField);
        Task<ServiceResponse> GetCustomField(int id);
        Task<ServiceResponse> GetCustomField(string name);
        Task<ServiceResponse> GetAllItemCustomFields();
        /// <summary>
        /// Takes a listId even though it reads list item records, while GetAllItemCustomFields and
        /// GetAllListCustomFields take no argument.
        /// </summary>
        Task<ServiceResponse> GetAllListItemCustomFields(int listId);
        Task<ServiceResponse> FillListItemCustomFieldsFromItemCustomFields(int listItemId, int itemId);
        Task<ServiceResponse> GetAllListCustomFields();
    }
}
