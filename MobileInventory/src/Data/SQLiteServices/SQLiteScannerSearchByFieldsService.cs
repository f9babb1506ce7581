/*
 * Stores scanner search-by-field records in the local SQLite database: it lists them all, finds
 * one by Name, inserts new ones and updates existing ones. Each method gets its connection from
 * the SQLiteBaseDatabase base class, runs a single sqlite-net call, and reports through a
 * ServiceResponse; only the two read methods fill ResponseObject. Any exception is caught, shown
 * to the user as an alert and returned as an Error response, so callers branch on ResponseType
 * rather than catching.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    public class SQLiteScannerSearchByFieldsService : SQLiteBaseDatabase, IScannerSearchByFieldsService
    {
        public async Task<ServiceResponse> GetScannerSearchByFields()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                // An empty table yields an empty list, not null, and is still reported as Success.
                List<ScannerSearchByField> scannerSearchByFields = await (await GetDatabaseConnection().ConfigureAwait(false))
                                       .Table<ScannerSearchByField>()
                                       .ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = scannerSearchByFields;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                // The alert text is the running method's declaring type name, a newline and the
                // exception message; the Error response is returned only after that awaited alert
                // finishes, with ResponseObject left unset.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        public async Task<ServiceResponse> GetScannerSearchByField(string name)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                // The Name comparison runs in SQL; a name with no match gives null with Success,
                // and if several rows share the name only the first returned is used, with no
                // order specified.
                ScannerSearchByField scannerSearchByField = await (await GetDatabaseConnection().ConfigureAwait(false))
                                       .Table<ScannerSearchByField>()
                                       .Where(s => s.Name == name)
                                       .FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = scannerSearchByField;
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + ex.Message, AppResources.OK);
                return serviceResponse;
            }
        }

        public async Task<ServiceResponse> InsertScannerSearchByField(ScannerSearchByField scannerSearchByField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                // The record is passed straight to InsertAsync; an insert that fails, for instance
                // on a constraint, goes to the catch and returns Error.
                await (await GetDatabaseConnection().ConfigureAwait(false)).InsertAsync(scannerSearchByField).ConfigureAwait(false);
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

        public async Task<ServiceResponse> UpdateScannerSearchByField(ScannerSearchByField scannerSearchByField)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                // UpdateAsync locates the row by primary key and its row count is discarded, so
                // updating a record that was never stored still returns Success; new records must
                // go through InsertScannerSearchByField.
                await (await GetDatabaseConnection().ConfigureAwait(false)).UpdateAsync(scannerSearchByField).ConfigureAwait(false);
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
