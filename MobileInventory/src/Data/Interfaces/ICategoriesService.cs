/*
 * Declares the category operations a data backend must provide: lookup by id or by name, the full
 * list, a list filtered by names, and delete, insert and update. Each one returns a Task of
 * ServiceResponse.
 */
using MobileInventory.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface ICategoriesService
    {
        /// <summary>
        /// Overloaded by parameter type. The int form looks up by id and the string form looks up
        /// by name.
        /// </summary>
        Task<ServiceResponse> GetCategory(int id);
        Task<ServiceResponse> GetCategory(string name);
        Task<ServiceResponse> GetCategories();
        Task<ServiceResponse> GetCertainCategories(List<string> categories);
        Task<ServiceResponse> DeleteCategory(int id);
        Task<ServiceResponse> InsertCategory(Category category);
        Task<ServiceResponse> UpdateCategory(Category category);
    }
}
