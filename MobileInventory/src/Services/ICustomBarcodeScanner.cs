/*
 * Declares one awaitable Scan call whose result is a string.
 */
using System.Threading.Tasks;

namespace MobileInventory.Services
{
    public interface ICustomBarcodeScanner
    {
        Task<string> Scan();
    }
}
