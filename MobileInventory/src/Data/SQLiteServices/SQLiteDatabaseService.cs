/*
 * Database-wide maintenance: re-running table creation, copying the database to a file path, and
 * closing the connection. Each async method gets the connection from the base class, runs one
 * operation, and reports the outcome as a ServiceResponse whose ResponseType is Success or Error.
 * On an exception it also shows an alert through the dialog service and returns the Error response
 * rather than rethrowing, so callers learn of failure only through ResponseType.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Inherits GetDatabaseConnection from SQLiteBaseDatabase and serves callers of both
    /// IDatabaseService and IDatabaseConnection.
    /// </summary>
    public class SQLiteDatabaseService : SQLiteBaseDatabase, IDatabaseService, IDatabaseConnection
    {
        /// <summary>
        /// Runs the table creation again; it keeps what exists and adds what is missing.
        /// </summary>
        public Task RecreateTablesAsync()
        {
            CreateTables();
            // CreateTables is called without awaiting, so an already-completed task is returned
            // only to fit the async signature.
            return Task.CompletedTask;
        }

        public async Task<ServiceResponse> BackupDatabase(string path)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The path is handed straight to BackupAsync, and on success the response carries
                // no object, only the result type.
                await connection.BackupAsync(path).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                // The alert text is the reflected declaring type and the exception message, each
                // on its own line.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }

        public async Task<ServiceResponse> CloseDatabase()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                await connection.CloseAsync();
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
    }
}
