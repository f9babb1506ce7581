/*
 * Reads and writes MeasurementUnit rows in the local SQLite database: lookups by name, by id or by
 * the default flag, a full listing, and insert, update and delete. Each method gets the connection
 * from SQLiteBaseDatabase, runs a single query or write, and returns a ServiceResponse carrying
 * Success and the result, or Error. Exceptions never leave these methods. They are reported to the
 * user through the IDialogService alert and converted into an Error response. A lookup that finds
 * nothing is still a Success with a null result.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    public class SQLiteMeasurementUnitsService : SQLiteBaseDatabase, IMeasurementUnitsService
    {
        /// <summary>
        /// Name is matched with SQL equality, so case and whitespace must agree exactly. If several
        /// units share a name, FirstOrDefaultAsync returns one of them, and no ordering decides
        /// which.
        /// </summary>
        public async Task<ServiceResponse> GetMeasurementUnit(string name)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var measurement = await connection.Table<MeasurementUnit>().Where(m => m.Name == name).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = measurement;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                // The message is a reflected type name, a newline and the exception text. The
                // method returns only after the awaited dialog call finishes.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> GetDefaultMeasurementUnit()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // Picks a unit flagged IsDefault. Nothing here enforces a single default, so with
                // two flagged rows one of them is returned. With none, the result is null but the
                // response is still Success.
                var measurement = await connection.Table<MeasurementUnit>().Where(m => m.IsDefault == true).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = measurement;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> GetMeasurementUnits()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The highest MeasurementUnitId comes first, so ids 4, 7, 5 are returned as 7, 5,
                // 4. An empty table gives an empty list, not null.
                var list = await connection.Table<MeasurementUnit>().OrderByDescending(l => l.MeasurementUnitId).ToListAsync().ConfigureAwait(false);
                response.ResponseObject = list;
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        /// <summary>
        /// This overload of the name lookup matches on MeasurementUnitId. An unknown id gives a
        /// null ResponseObject with Success.
        /// </summary>
        public async Task<ServiceResponse> GetMeasurementUnit(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                var measurement = await connection.Table<MeasurementUnit>().Where(m => m.MeasurementUnitId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = measurement;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> DeleteMeasurementUnit(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The unit is fetched as an object because DeleteAsync removes the row matching
                // that object's primary key.
                var measurement = await connection.Table<MeasurementUnit>().Where(l => l.MeasurementUnitId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                await connection.DeleteAsync(measurement).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                // On any failure during lookup or delete, the user sees the alert and the caller
                // gets Error with no result object set.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> InsertMeasurementUnit(MeasurementUnit measurementUnit)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // This call is awaited without ConfigureAwait(false), unlike the reads. The rest
                // of this method therefore resumes on the captured synchronization context, if
                // there is one.
                await connection.InsertAsync(measurementUnit);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> UpdateMeasurementUnit(MeasurementUnit measurementUnit)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // As with the insert, there is no ConfigureAwait(false). UpdateAsync matches the
                // row by primary key, and a key with no row changes nothing while still yielding
                // Success.
                await connection.UpdateAsync(measurementUnit);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
    }
}
