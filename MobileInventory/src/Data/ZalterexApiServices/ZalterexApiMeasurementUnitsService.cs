/*
 * Implements IMeasurementUnitsService with seven members, each throwing
 * System.NotImplementedException as its only statement. No ServiceResponse is returned and no
 * storage is touched.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using System.Threading.Tasks;

namespace MobileInventory.Data.ZalterexApiServices
{
    public class ZalterexApiMeasurementUnitsService : IMeasurementUnitsService
    {
        public Task<ServiceResponse> DeleteMeasurementUnit(int id)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// No default unit is produced. A caller asking for one gets the exception at the call
        /// itself rather than a response to check.
        /// </summary>
        public Task<ServiceResponse> GetDefaultMeasurementUnit()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetMeasurementUnit(string name)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetMeasurementUnit(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> GetMeasurementUnits()
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> InsertMeasurementUnit(MeasurementUnit measurementUnit)
        {
            throw new System.NotImplementedException();
        }

        public Task<ServiceResponse> UpdateMeasurementUnit(MeasurementUnit measurementUnit)
        {
            throw new System.NotImplementedException();
        }
    }
}
