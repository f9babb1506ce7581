/*
 * Declares two awaitable ways to get an image: as raw bytes or as a FileResult.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MobileInventory.Services
{
    public interface IPhotoPicker
    {
        Task<byte[]> GetImageStreamAsync();
        Task<FileResult> GetImageFileResult();
    }
}
