/*
 * Reads and writes ListType rows in the local SQLite database through the async connection that
 * SQLiteBaseDatabase provides. Every method follows the same pattern: get the connection, run one
 * query or write, and wrap the outcome in a ServiceResponse whose ResponseType is Success or
 * Error. Exceptions are caught, shown to the user through the IDialogService found via
 * DependencyService, and turned into an Error response instead of being rethrown. Callers must
 * therefore check ResponseType rather than expect exceptions.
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
    public class SQLiteListTypesService : SQLiteBaseDatabase, IListTypesService
    {
        public async Task<ServiceResponse> GetListType(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // FirstOrDefaultAsync yields null when no row has this id, and the method still
                // reports Success, so a caller must test ResponseObject for null to tell a missing
                // list type from a found one.
                var list = await connection.Table<ListType>().Where(t => t.ListTypeId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = list;
                return response;
            }
            catch (Exception e)
            {
                // ResponseObject is not set on failure, so it keeps whatever value the new
                // ServiceResponse started with.
                response.ResponseType = ResponseType.Error;
                // The alert text is a type name from reflection, a line break, then the exception
                // message. The alert is awaited, so the returned task finishes only after the
                // dialog call completes.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> GetListTypes()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // Sorted by ListTypeId descending, so ids 1, 2, 3 come back as 3, 2, 1. The result
                // is a List<ListType>, which is empty when the table has no rows.
                var list = await connection.Table<ListType>().OrderByDescending(l => l.ListTypeId).ToListAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = list;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> DeleteListType(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The row is loaded first because DeleteAsync takes an object and removes the row
                // that matches its primary key, not a bare id.
                var type = await connection.Table<ListType>().Where(l => l.ListTypeId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                await connection.DeleteAsync(type).ConfigureAwait(false);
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
        public async Task<ServiceResponse> InsertListType(ListType listType)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The object is written as a new row. A constraint violation, such as a duplicate
                // key, surfaces as an exception and ends in the Error branch.
                await connection.InsertAsync(listType).ConfigureAwait(false);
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
        public async Task<ServiceResponse> UpdateListType(ListType listType)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // UpdateAsync finds the row by the object's primary key and overwrites its
                // columns. If no row has that key, nothing changes and the method still reports
                // Success.
                await connection.UpdateAsync(listType).ConfigureAwait(false);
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
