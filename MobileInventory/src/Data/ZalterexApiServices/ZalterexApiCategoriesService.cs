/*
 * Implements ICategoriesService without touching any storage. Each of its seven members throws
 * System.NotImplementedException as its only statement, so no ServiceResponse is ever produced.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileInventory.Data.ZalterexApiServices
{
    /// <summary>
    /// Holds no fields or connection, and swapping it in for another ICategoriesService makes every
    /// category call end in an exception.
    /// </summary>
    public class ZalterexApiCategoriesService : ICategoriesService
    {
        public Task<ServiceResponse> DeleteCategory(int id)
        {
            // These methods are not async, so the exception is thrown by the call itself before
            // any Task exists. Code that awaits, say, DeleteCategory sees it at the call, and no
            // ResponseType.Error response or alert is produced.
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCategories()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCategory(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCategory(string name)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetCertainCategories(List<string> categories)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertCategory(Category category)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateCategory(Category category)
        {
            throw new System.NotImplementedException();
        }
    }
}
