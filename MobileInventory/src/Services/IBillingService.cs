/*
 * Declares asynchronous in-app billing calls on Plugin.InAppBilling types: listing products and
 * purchases by ItemType, buying, acknowledging by token, and consuming, each yielding a
 * BillingResponse.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.InAppBilling;

namespace MobileInventory.Services
{
    public interface IBillingService
    {
        Task<BillingResponse> GetProducts(List<string> productIds, ItemType itemType);
        Task<BillingResponse> MakePurchase(string productId, ItemType itemType);
        Task<BillingResponse> AcknowledgePurchase(string purchaseToken);
        Task<BillingResponse> ConsumeProduct(string productId, string purchaseToken);
        Task<BillingResponse> GetPurchases(ItemType itemType);
    }
}
