/*
 * Implements IItemsService with twelve members, each of which throws
 * System.NotImplementedException as its only statement. It reads no storage and returns no
 * ServiceResponse.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.ZalterexApiServices
{
    /// <summary>
    /// Contains no fields, so no instance setup is needed before these calls fail.
    /// </summary>
    public class ZalterexApiItemsService : IItemsService
    {
        public Task<ServiceResponse> GetItem(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItem(string barcode)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItems(string[] searchText)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetFullItems()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> DeleteItem(int id)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// When omitted, storageId defaults to null. Either way the throw comes before the value is
        /// looked at, and no items are deleted.
        /// </summary>
        public Task<ServiceResponse> DeleteAllItemsInStorage(int? storageId = null)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItemsCount()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertItem(Item item)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateItem(Item item)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetAllItems()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The search text is never inspected, and the call throws synchronously instead of
        /// returning a task.
        /// </summary>
        public Task<ServiceResponse> GetItemByScanner(string searchText)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetItemsWithImage()
        {
            throw new System.NotImplementedException();
        }
    }
}
