/*
 * Declares asynchronous measurement unit operations, each returning a Task of ServiceResponse. A
 * unit is looked up by name or by int id, and the default unit is fetched without any key.
 */
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Data.Interfaces
{
    public interface IMeasurementUnitsService
    {
        Task<ServiceResponse> GetMeasurementUnit(string name);
        Task<ServiceResponse> GetDefaultMeasurementUnit();
        Task<ServiceResponse> GetMeasurementUnits();
        Task<ServiceResponse> GetMeasurementUnit(int id);
        Task<ServiceResponse> DeleteMeasurementUnit(int id);
        Task<ServiceResponse> InsertMeasurementUnit(MeasurementUnit measurementUnit);
        Task<ServiceResponse> UpdateMeasurementUnit(MeasurementUnit measurementUnit);
    }
}
