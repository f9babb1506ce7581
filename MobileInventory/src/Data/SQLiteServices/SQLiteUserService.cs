/*
 * Reads and writes User rows through the inherited GetDatabaseConnection, returning each outcome
 * as a ServiceResponse. Every method gets the connection, runs its query or write and marks
 * Success. Any exception becomes ResponseType.Error plus an alert through the IDialogService from
 * DependencyService. No state is shared between calls.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Services;
using SQLite;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

using Resource = MobileInventory.Resources.AppResources;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Keeps no fields of its own. Each call fetches the connection afresh from the base class.
    /// </summary>
    public class SQLiteUserService : SQLiteBaseDatabase, IUserService
	{
        public async Task<ServiceResponse> GetUser(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // FirstOrDefaultAsync yields null for an unknown id, which is still reported as
                // Success with a null ResponseObject.
                var user = await db.Table<User>().Where(u => u.UserId == id).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = user;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                // The error path sets only ResponseType, leaving ResponseObject unset for callers
                // that skip the check.
                serviceResponse.ResponseType = ResponseType.Error;

                // Shows the reflected declaring type and the exception message on separate lines.
                // The method waits on that task before returning.
                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }

        public async Task<ServiceResponse> GetUsers()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // Sorted by UserId descending: ids 4, 7 and 5 come back as 7, 5, 4. An empty table
                // gives an empty list marked Success.
                var users = await db.Table<User>().OrderByDescending(l => l.UserId).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = users;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }

        public async Task<ServiceResponse> DeleteUser(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // The user is first read by UserId, and the object found is what DeleteAsync
                // receives. Failures in either await go to the same catch.
                await db.DeleteAsync(await db.Table<User>().Where(u => u.UserId == id).FirstOrDefaultAsync().ConfigureAwait(false)).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }

        public async Task<ServiceResponse> InsertUser(User user)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // The given User is inserted as passed, and the response carries no object back.
                await db.InsertAsync(user).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }

        public async Task<ServiceResponse> UpdateUser(User user)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // The affected row count is not examined, so a Success response says nothing about
                // how many rows changed.
                await db.UpdateAsync(user).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }
    }
}
