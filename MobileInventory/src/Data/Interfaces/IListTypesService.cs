/*
 * Declares asynchronous get, list, insert, update and delete operations for ListType records, each
 * returning a Task of ServiceResponse for callers to await.
 */
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Data.Interfaces
{
    public interface IListTypesService
    {
        Task<ServiceResponse> GetListType(int id);
        Task<ServiceResponse> GetListTypes();
        Task<ServiceResponse> DeleteListType(int id);
        Task<ServiceResponse> InsertListType(ListType listType);
        Task<ServiceResponse> UpdateListType(ListType listType);
    }
}
