/*
 * Declares two asynchronous database operations: backing up to a given path, and closing.
 */
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface IDatabaseService
    {
        Task<ServiceResponse> BackupDatabase(string path);
        Task<ServiceResponse> CloseDatabase();
    }
}
