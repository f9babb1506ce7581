/*
 * Declares one awaitable save taking a file name and ImageSource, returning a string.
 */
using Xamarin.Forms;
using System.Threading.Tasks;

namespace MobileInventory.Services
{
    public interface ISavePhoto
    {
        Task<string> SavePhoto(string fileName, ImageSource imageSource);
    }
}
