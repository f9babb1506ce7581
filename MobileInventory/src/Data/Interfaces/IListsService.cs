/*
 * Declares asynchronous operations on lists and the list items inside them, each returning a Task
 * of ServiceResponse. Lists are addressed by an int id. A list item is addressed by its list id
 * together with its own id, an item id or a barcode.
 */
using System.Threading.Tasks;
using MobileInventory.Models;
using System.Collections.Generic;

namespace MobileInventory.Data.Interfaces
{
    public interface IListsService
    {
		Task<ServiceResponse> GetLists();
		Task<ServiceResponse> GetList(int id);
		Task<ServiceResponse> GetListItemsCount(int listId);
		/// <summary>
		/// Sets the deleted state through a boolean; permanent removal is the separate
		/// DeleteListForever call.
		/// </summary>
		Task<ServiceResponse> ChangeListDeleteStatus(int id, bool isDeleted);
		Task<ServiceResponse> DeleteListForever(int id);
		Task<ServiceResponse> GetListsCount();
        Task<ServiceResponse> GetMaxListId();
        Task<ServiceResponse> InsertList(List list);
		Task<ServiceResponse> UpdateList(List list);
		Task<ServiceResponse> GetListItems(int listId);
        Task<ServiceResponse> GetListItemsFull(int listId);
        Task<ServiceResponse> GetListItem(int listId, int listItemId);
        Task<ServiceResponse> InsertListItem(ListItem listItem);
		Task<ServiceResponse> UpdateListItem(ListItem listItem);
        Task<ServiceResponse> DeleteListItem(int listId, int listItemId);
        /// <summary>
        /// List&lt;int&gt; here is the generic collection, while the bare List in InsertList and
        /// UpdateList is the model type.
        /// </summary>
        Task<ServiceResponse> CountExportedLists(List<int> listIds);
        Task<ServiceResponse> GetListItemFull(int listId, int listItemId);
		Task<ServiceResponse> GetListItemByItemId(int listId, int itemId);
		Task<ServiceResponse> DeleteAllListsInStorage(int storageId);
		Task<ServiceResponse> CheckListsCountOnDelete();
		Task<ServiceResponse> GetLastListIdInSystem();
		Task<ServiceResponse> GetListItemByBarcode(int listId, string barcode);
	}
}
