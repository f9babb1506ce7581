/*
 * Declares the contract for listing, looking up by name, inserting and updating scanner
 * search-by-field records; every operation is asynchronous and reports its outcome through a
 * ServiceResponse.
 */
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface IScannerSearchByFieldsService
    {
        Task<ServiceResponse> GetScannerSearchByFields();
        Task<ServiceResponse> GetScannerSearchByField(string name);
        Task<ServiceResponse> InsertScannerSearchByField(ScannerSearchByField scannerSearchByField);
        Task<ServiceResponse> UpdateScannerSearchByField(ScannerSearchByField scannerSearchByField);
    }
}
