/*
 * Declares asynchronous operations on Configuration records. There are default lookups, one for
 * SQL import and one per ImportExportConfigurationType, plus lookup by id and listing all records
 * or one type. Insert, update, single delete and delete-all complete the set.
 */
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface IConfigurationsService
    {
        Task<ServiceResponse> GetDefaultImportSqlConfiguration();
        Task<ServiceResponse> GetDefaultConfiguration(ImportExportConfigurationType type);
        Task<ServiceResponse> GetConfiguration(int id);
        Task<ServiceResponse> InsertConfiguration(Configuration configuration);
        Task<ServiceResponse> UpdateConfiguration(Configuration configuration);
        Task<ServiceResponse> GetConfigurations();
        Task<ServiceResponse> GetConfigurations(ImportExportConfigurationType type);
        Task<ServiceResponse> DeleteConfiguration(int id);
        /// <summary>
        /// Takes no id or type, so unlike DeleteConfiguration it offers no way to limit which
        /// records it removes.
        /// </summary>
        Task<ServiceResponse> DeleteAllConfigurations();
    }
}
