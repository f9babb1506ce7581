/*
 * Reads and writes Tag rows through the connection returned by the inherited
 * GetDatabaseConnection, and wraps every outcome in a ServiceResponse. Every method has the same
 * shape. It gets the connection, runs its query or write, and sets ResponseType.Success, also
 * setting ResponseObject for reads. Any exception is caught, turned into ResponseType.Error and
 * shown to the user through the IDialogService resolved from Xamarin.Forms DependencyService. No
 * state is kept between calls, so the methods can be used in any order.
 */
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Services;
using SQLite;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

using Resource = MobileInventory.Resources.AppResources;

namespace MobileInventory.Data.SQLiteServices
{
    /// <summary>
    /// Adds no fields to SQLiteBaseDatabase. Everything each method needs comes from
    /// GetDatabaseConnection at call time.
    /// </summary>
    public class SQLiteTagsService : SQLiteBaseDatabase, ITagsService
	{
        /// <summary>
        /// Matches with string Contains on tagNames, so a tag is returned when its whole name
        /// occurs anywhere inside tagNames. For example, with tagNames "red,blue" the tags named
        /// "red" and "blue" match, and so would a tag named "e".
        /// </summary>
        public async Task<ServiceResponse> GetTags(string tagNames)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                // ConfigureAwait(false) lets the rest of the method continue on any thread instead
                // of the captured context. This also means the catch block may request the dialog
                // from a non-UI thread.
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                var tags = await db.Table<Tag>().Where(t => tagNames.Contains(t.Name)).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                // An empty list is still a Success, so callers tell "no matching tags" apart from
                // a failure by ResponseType, not by the list.
                serviceResponse.ResponseObject = tags;

                return serviceResponse;
            }
            catch (System.Exception ex)
            {
                // ResponseObject is left unset on this path, so callers must check ResponseType
                // before reading it.
                serviceResponse.ResponseType = ResponseType.Error;

                // The alert text is the reflected declaring type name, a line break, then the
                // exception message. The call is awaited, so the method returns only after that
                // task completes.
                await DependencyService.Get<IDialogService>().DisplayAlert(
                    Resource.Error, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + System.Environment.NewLine + ex.Message, Resource.OK);

                return serviceResponse;

            }
        }

        public async Task<ServiceResponse> GetTag(string name)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // Exact equality on Name. If no row matches, ResponseObject is null and the
                // response is still a Success. If several rows share the name, only the first one
                // the query returns is given back.
                var tag = await db.Table<Tag>().Where(t => t.Name == name).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = tag;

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

        public async Task<ServiceResponse> GetTags()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // Newest ids first: tags with TagId 1, 2 and 3 come back as 3, 2, 1.
                var tags = await db.Table<Tag>().OrderByDescending(l => l.TagId).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = tags;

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

        public async Task<ServiceResponse> GetCertainTags(List<string> tags)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // List Contains matches whole names against any entry, so a name absent from the
                // table simply produces no row. For example, ["red","x"] returns only the "red"
                // tag when "x" does not exist, and an empty list returns an empty list.
                var tagInDb = await db.Table<Tag>().Where(t => tags.Contains(t.Name)).ToListAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = tagInDb;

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

        public async Task<ServiceResponse> GetTag(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // As with the name lookup, an unknown id gives Success with a null ResponseObject.
                var tag = await db.Table<Tag>().Where(t => t.TagId == id).FirstOrDefaultAsync().ConfigureAwait(false);

                serviceResponse.ResponseType = ResponseType.Success;
                serviceResponse.ResponseObject = tag;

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

        public async Task<ServiceResponse> DeleteTag(int id)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // Two steps: the row is fetched by TagId first, and then that fetched object is
                // handed to DeleteAsync. Any exception from either step lands in the catch below.
                await db.DeleteAsync(await db.Table<Tag>().Where(t => t.TagId == id).FirstOrDefaultAsync().ConfigureAwait(false)).ConfigureAwait(false);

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

        public async Task<ServiceResponse> InsertTag(Tag tag)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // The caller's Tag object is passed straight to InsertAsync, and nothing from the
                // insert is put into the response.
                await db.InsertAsync(tag).ConfigureAwait(false);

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

        public async Task<ServiceResponse> UpdateTag(Tag tag)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                var db = await GetDatabaseConnection().ConfigureAwait(false);
                // The row count from UpdateAsync is discarded, so Success here means only that no
                // exception was thrown.
                await db.UpdateAsync(tag).ConfigureAwait(false);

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
