/*
 * Reads and writes Category rows in the local SQLite database and reports each outcome as a
 * ServiceResponse rather than as an exception. Every method opens the connection through
 * GetDatabaseConnection from the base class, runs one query or write, and marks the response
 * Success. Read methods also put their result in ResponseObject. Any exception is caught in the
 * same method, so callers must check ResponseType. The user is shown an error alert, and the
 * response comes back marked Error with no ResponseObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using Xamarin.Forms;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Holds no fields of its own, so the methods share no state here beyond what the base class
    /// keeps for its connection.
    /// </summary>
    public class SQLiteCategoriesService : SQLiteBaseDatabase, ICategoriesService
    {
        /// <summary>
        /// Looks a category up by its CategoryId and returns it in ResponseObject.
        /// </summary>
        public async Task<ServiceResponse> GetCategory(int id)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseContext = await GetDatabaseConnection().ConfigureAwait(false);
                // FirstOrDefaultAsync yields null when no row has this id, so a missing category
                // still comes back as Success with a null ResponseObject.
                var category = await databaseContext.Table<Category>().Where(c => c.CategoryId==id).FirstOrDefaultAsync().ConfigureAwait(false);

                response.ResponseType = ResponseType.Success;
                response.ResponseObject = category;

                return response;
            }
            catch (Exception ex)
            {
                // Mapping the failure to Error and returning normally keeps callers from having to
                // catch exceptions. The same pattern repeats in every method below.
                response.ResponseType = ResponseType.Error;

                // The alert body is the text of the current method's declaring type, a new line,
                // then the exception message, framed by the localized Error title and OK button.
                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Looks a category up by exact equality on Name instead of by id.
        /// </summary>
        public async Task<ServiceResponse> GetCategory(string name)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseContext = await GetDatabaseConnection().ConfigureAwait(false);
                // If several rows share this name, only the first row the query returns is given
                // back. If none do, the result is null but still marked Success.
                var category = await databaseContext.Table<Category>().Where(c => c.Name==name).FirstOrDefaultAsync().ConfigureAwait(false);

                response.ResponseType=ResponseType.Success;
                response.ResponseObject=category;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType=ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Returns every category as a list in ResponseObject.
        /// </summary>
        public async Task<ServiceResponse> GetCategories()
        {
            var response = new ServiceResponse();
            try
            {
                var databaseCotext = await GetDatabaseConnection().ConfigureAwait(false);
                // Sorting descending by CategoryId puts the largest ids first; for ids 1, 5 and 3
                // the list order is 5, 3, 1. An empty table gives an empty list.
                var categories = await databaseCotext.Table<Category>().OrderByDescending(l => l.CategoryId).ToListAsync().ConfigureAwait(false);

                response.ResponseType=ResponseType.Success;
                response.ResponseObject=categories;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType=ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Returns the categories whose Name appears in the given list of names.
        /// </summary>
        public async Task<ServiceResponse> GetCertainCategories(List<string> categories)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseCotext = await GetDatabaseConnection().ConfigureAwait(false);
                // Each stored row is tested once against the list, so a name repeated in the
                // argument does not repeat the row. Names with no matching row are simply absent
                // from the result.
                var certainCategories = await databaseCotext.Table<Category>().Where(c => categories.Contains(c.Name)).ToListAsync().ConfigureAwait(false);

                response.ResponseType=ResponseType.Success;
                response.ResponseObject=certainCategories;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType=ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Removes the category with the given id and sets no ResponseObject.
        /// </summary>
        public async Task<ServiceResponse> DeleteCategory(int id)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseContext = await GetDatabaseConnection().ConfigureAwait(false);
                var category = await databaseContext.Table<Category>().Where(c => c.CategoryId == id).FirstOrDefaultAsync().ConfigureAwait(false);

                // The row is fetched first and that object is handed to DeleteAsync, so the delete
                // acts on the row found by the id lookup.
                await databaseContext.DeleteAsync(category).ConfigureAwait(false);
                response.ResponseType = ResponseType.Success;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Adds the given category as a new row; the response carries only the Success or Error
        /// status.
        /// </summary>
        public async Task<ServiceResponse> InsertCategory(Category category)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseContext = await GetDatabaseConnection().ConfigureAwait(false);
                await databaseContext.InsertAsync(category).ConfigureAwait(false);

                response.ResponseType = ResponseType.Success;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType=ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }

        /// <summary>
        /// Writes the given category's values over its stored row; the response carries only the
        /// Success or Error status.
        /// </summary>
        public async Task<ServiceResponse> UpdateCategory(Category category)
        {
            var response = new ServiceResponse();
            try
            {
                var databaseContext = await GetDatabaseConnection().ConfigureAwait(false);
                await databaseContext.UpdateAsync(category).ConfigureAwait(false);

                response.ResponseType = ResponseType.Success;

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseType = ResponseType.Error;

                await DependencyService.Get<IDialogService>().DisplayAlert(AppResources.Error,
                    MethodBase.GetCurrentMethod().DeclaringType + Environment.NewLine + ex.Message,
                    AppResources.OK);

                return response;
            }
        }
    }
}
