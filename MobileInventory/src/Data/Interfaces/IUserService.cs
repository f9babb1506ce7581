/*
 * Declares asynchronous get, list, insert, update and delete operations for User records, each
 * returning ServiceResponse.
 */
using System.Threading.Tasks; 
using MobileInventory.Models;

namespace MobileInventory.Data.Interfaces
{
    public interface IUserService
    {
		Task<ServiceResponse> GetUser(int id);
        Task<ServiceResponse> GetUsers();
        Task<ServiceResponse> DeleteUser(int id);
        Task<ServiceResponse> InsertUser(User user);
		Task<ServiceResponse> UpdateUser(User user);
    }
}
