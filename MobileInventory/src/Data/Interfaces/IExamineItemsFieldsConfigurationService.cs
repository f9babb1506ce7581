/*
 * Declares the contract for reading and updating the stored examine-items field configuration,
 * where each call returns a ServiceResponse.
 */
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
{
    public interface IExamineItemsFieldsConfigurationService
    {
        Task<ServiceResponse> GetExamineItemsFieldsConfiguration();
        Task<ServiceResponse> UpdateExamineItemsFieldsConfiguration(ExamineItemsFieldsConfiguration configuration);
    }
}
