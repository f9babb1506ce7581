/*
 * Reads and updates the examine-items field configuration kept in the local SQLite database, using
 * the connection supplied by the SQLiteBaseDatabase base class. Both methods follow one pattern:
 * fetch the connection, run one sqlite-net call, and wrap the outcome in a ServiceResponse whose
 * ResponseType tells the caller whether it worked. Exceptions never propagate; each is caught,
 * shown to the user as an alert and turned into an Error response.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    public class SQLiteExamineItemsFieldsConfigurationService : SQLiteBaseDatabase, IExamineItemsFieldsConfigurationService
    {
        public async Task<ServiceResponse> GetExamineItemsFieldsConfiguration()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // Only the first row is read, so the table is treated as holding one
                // configuration; an empty table yields null, still reported as Success, so callers
                // must check ResponseObject.
                ExamineItemsFieldsConfiguration examineItemsFieldsConfiguration = await connection.Table<ExamineItemsFieldsConfiguration>().FirstOrDefaultAsync().ConfigureAwait(false);
                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = examineItemsFieldsConfiguration;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        public async Task<ServiceResponse> UpdateExamineItemsFieldsConfiguration(ExamineItemsFieldsConfiguration configuration)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // UpdateAsync matches the row by primary key and its returned row count is
                // ignored, so an update that touches no row still reports Success.
                await connection.UpdateAsync(configuration).ConfigureAwait(false);
                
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
