/*
 * Declares awaitable lookups against a Configuration: one item by barcode, or items by search
 * text.
 */
using System.Threading.Tasks;
using MobileInventory.Models;

namespace MobileInventory.Services
{
    public interface ISqlService
    {
        Task<ServiceResponse> GetItem(Configuration configuration, string barcode);
        Task<ServiceResponse> GetItems(Configuration configuration, string searchText);
    }
}
