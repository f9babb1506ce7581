/*
 * Declares the asynchronous item operations. Every member returns a Task of ServiceResponse, so
 * callers await it and read the outcome from that shared response type rather than from typed
 * return values.
 */
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Data.Interfaces
{
    public interface IItemsService 
    {
        Task<ServiceResponse> GetItem(int id);
        Task<ServiceResponse> GetItem(string barcode);
        Task<ServiceResponse> GetItems(string[] searchText);
        Task<ServiceResponse> GetFullItems();
        Task<ServiceResponse> DeleteItem(int id);
        Task<ServiceResponse> DeleteAllItemsInStorage(int? storageId = null);
        Task<ServiceResponse> GetItemsCount();
        Task<ServiceResponse> InsertItem(Item item);
        Task<ServiceResponse> UpdateItem(Item item);
        Task<ServiceResponse> GetAllItems();
        Task<ServiceResponse> GetItemByScanner(string searchText);
        Task<ServiceResponse> GetItemsWithImage();
    }
}
