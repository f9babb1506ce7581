/*
 * Declares asynchronous get, list, insert, update and delete operations for Storage records, each
 * returning a Task of ServiceResponse.
 */
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Data.Interfaces
{
    public interface IStoragesService
    {
        Task<ServiceResponse> GetStorage(int id);
        Task<ServiceResponse> GetStorages();
        Task<ServiceResponse> DeleteStorage(int id);
        Task<ServiceResponse> InsertStorage(Storage storage);
        Task<ServiceResponse> UpdateStorage(Storage storage);
    }
}
