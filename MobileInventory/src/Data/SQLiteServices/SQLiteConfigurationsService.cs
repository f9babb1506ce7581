/*
 * Reads and writes import/export configuration rows in the local SQLite database through the
 * sqlite-net async API. Every method follows the same path: it gets a connection from the base
 * class's GetDatabaseConnection, runs one query or write on the Configuration table, and reports
 * the outcome in a ServiceResponse. On success ResponseType is Success, and any rows read are
 * placed in ResponseObject. On an exception ResponseType is Error, and an alert is shown through
 * the IDialogService that Xamarin.Forms DependencyService resolves. The class holds no fields of
 * its own, so callers must check ResponseType and cast ResponseObject to the expected type,
 * because these methods do not rethrow the exception they catch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;

using Xamarin.Forms;

using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.Data.Interfaces;
using MobileInventory.Resources;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Implements IConfigurationsService on top of the shared SQLiteBaseDatabase connection. A
    /// method that finds nothing still reports Success, with a null or empty ResponseObject.
    /// </summary>
    public class SQLiteConfigurationsService : SQLiteBaseDatabase, IConfigurationsService
    {
        /// <summary>
        /// Returns the default Import configuration whose provider is MSSQL, MySQL or PostgreSQL.
        /// It reports Success with a null ResponseObject when no row matches.
        /// </summary>
        public async Task<ServiceResponse> GetDefaultImportSqlConfiguration()
        {
            // The response is created before the try block so the catch block can fill in the same
            // object and return it.
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // The two Where calls combine with AND. For example, a row with Provider MySQL,
                // IsDefault true and Type Import matches, but the same row with Type Export does
                // not. There is no ordering, so if several rows match, SQLite decides which one
                // FirstOrDefaultAsync returns.
                Models.Configuration SqlConfiguration = await dbConnection.Table<Models.Configuration>().Where(c => c.Provider == ImportExportConfigurationProvider.MSSQL || c.Provider == ImportExportConfigurationProvider.MySQL || c.Provider == ImportExportConfigurationProvider.PostgreSQL).Where(c => c.IsDefault == true && c.Type == ImportExportConfigurationType.Import).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = SqlConfiguration;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                // The alert shows the current method's declaring type, then the exception message
                // on a new line. After the alert is awaited, the Error response is returned.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Like the SQL lookup above, but with no provider filter: it returns the default
        /// configuration of the requested type, or null if there is none.
        /// </summary>
        public async Task<ServiceResponse> GetDefaultConfiguration(ImportExportConfigurationType type)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // If more than one row of this type is marked IsDefault, nothing here picks
                // between them, and SQLite's row order decides which one comes back.
                Models.Configuration configuration = await dbConnection.Table<Models.Configuration>().Where(i => i.Type == type && i.IsDefault == true).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = configuration;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Looks up one configuration by ConfigurationId. An unknown id gives Success with a null
        /// ResponseObject, not Error.
        /// </summary>
        public async Task<ServiceResponse> GetConfiguration(int id)
        {
            ServiceResponse serviceResponse = new ServiceResponse();

            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                Models.Configuration configuration = await dbConnection.Table<Models.Configuration>().Where(i => i.ConfigurationId == id).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = configuration;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Inserts the given object as a new row. Only the ResponseType is set on the returned
        /// response; ResponseObject stays unset.
        /// </summary>
        public async Task<ServiceResponse> InsertConfiguration(Models.Configuration configuration)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // sqlite-net maps the object's properties onto the table's columns. A constraint
                // violation throws here and lands in the catch block.
                await dbConnection.InsertAsync(configuration).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Writes the given object's values over the existing row that has the same primary key.
        /// The caller must pass an object whose key matches a stored row.
        /// </summary>
        public async Task<ServiceResponse> UpdateConfiguration(Models.Configuration configuration)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                await dbConnection.UpdateAsync(configuration).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns every stored configuration as a List, highest ConfigurationId first. An empty
        /// table gives an empty list with Success.
        /// </summary>
        public async Task<ServiceResponse> GetConfigurations()
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // Sorting by ConfigurationId descending puts the highest ids at the front. For
                // example, ids 1, 2 and 5 come back as 5, 2, 1.
                List<Models.Configuration> configurations = await dbConnection.Table<Models.Configuration>().OrderByDescending(l => l.ConfigurationId).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = configurations;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Same as the overload above, but limited to one ImportExportConfigurationType. The sort
        /// order is the same, so both overloads list rows in the same order.
        /// </summary>
        public async Task<ServiceResponse> GetConfigurations(ImportExportConfigurationType type)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                List<Models.Configuration> configurations = await dbConnection.Table<Models.Configuration>().Where(l => l.Type == type).OrderByDescending(l => l.ConfigurationId).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = configurations;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Deletion takes two steps: read the row by id, then pass that object to DeleteAsync,
        /// which removes the row by its primary key.
        /// </summary>
        public async Task<ServiceResponse> DeleteConfiguration(int id)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // The delete below acts on whatever object this lookup returns, so the id given
                // here decides which row is removed.
                Models.Configuration configuration = await dbConnection.Table<Models.Configuration>().Where(c => c.ConfigurationId == id).FirstOrDefaultAsync().ConfigureAwait(false);

                await dbConnection.DeleteAsync(configuration).ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        /// <summary>
        /// Removes every row from the Configuration table in one call. It reports Success even when
        /// the table was already empty.
        /// </summary>
        public async Task<ServiceResponse> DeleteAllConfigurations()
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                SQLite.SQLiteAsyncConnection dbConnection = await GetDatabaseConnection().ConfigureAwait(false);

                // This statement empties the Configuration table only and does not touch other
                // tables that share the connection.
                await dbConnection.DeleteAllAsync<Models.Configuration>().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }
    }
}
