/*
 * Manages Storage rows in the local SQLite database and, on delete, also removes the items and
 * lists tied to that storage. Each method gets the connection from SQLiteBaseDatabase, runs one
 * query or write, and returns a ServiceResponse marked Success or Error. The delete path calls
 * IItemsService and IListsService, resolved through DependencyService, before removing the storage
 * row itself. Exceptions are caught, shown through the IDialogService alert and turned into an
 * Error response instead of being rethrown.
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
    public class SQLiteStoragesService : SQLiteBaseDatabase, IStoragesService
    {
        public async Task<ServiceResponse> GetStorage(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // An unknown id yields a null ResponseObject, yet ResponseType is still Success.
                var storage = await connection.Table<Storage>().Where(strg => strg.StorageId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                response.ResponseObject = storage;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> GetStorages()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // No ordering is applied here, unlike the list-type and unit listings, so rows
                // come back in whatever order SQLite returns them.
                var list = await connection.Table<Storage>().ToListAsync().ConfigureAwait(false);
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

        public async Task<ServiceResponse> DeleteStorage(int id)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                // The connection is fetched up front but is used only for the storage row at the
                // end. The two cascade calls go through their own services.
                var connection = await GetDatabaseConnection().ConfigureAwait(false);

                //Delete items
                await DependencyService.Get<IItemsService>().DeleteAllItemsInStorage(id);

                //Delete lists where the item is in
                await DependencyService.Get<IListsService>().DeleteAllListsInStorage(id);

                //Delete Storage
                var strg = await connection.Table<Storage>().Where(s => s.StorageId == id).FirstOrDefaultAsync().ConfigureAwait(false);
                // DeleteAsync removes the row whose primary key matches the loaded object.
                await connection.DeleteAsync(strg).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;
                return response;
            }
            catch (Exception e)
            {
                response.ResponseType = ResponseType.Error;
                // A failure at any step leaves the earlier cascade deletions in place, because no
                // transaction wraps these calls. The caller gets Error after the alert is
                // dismissed.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error, MethodBase.GetCurrentMethod().DeclaringType.ToString() + Environment.NewLine + e.Message, AppResources.OK);
                return response;
            }
        }
        public async Task<ServiceResponse> InsertStorage(Storage storage)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The Storage object becomes a new row. Any database exception, such as a key
                // conflict, ends in the Error branch.
                await connection.InsertAsync(storage).ConfigureAwait(false);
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
        public async Task<ServiceResponse> UpdateStorage(Storage storage)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                var connection = await GetDatabaseConnection().ConfigureAwait(false);
                // The row is located by the object's primary key. A key with no row changes
                // nothing and still returns Success.
                await connection.UpdateAsync(storage).ConfigureAwait(false);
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
