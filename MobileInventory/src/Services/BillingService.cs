/*
 * Each public method hands a lambda to Call. Call takes CrossInAppBilling.Current, connects, runs
 * the lambda, and disconnects in finally, even on an early return. No method throws to its caller:
 * a failed connect, a null result, a purchase exception or any other exception each become a
 * BillingResponse with IsSuccess false and a message. Acknowledge and consume turn a false store
 * answer into a NotOwned exception, so the user gets the same localized text as for a NotOwned
 * error from the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileInventory.Resources;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Talks to the app store through Plugin.InAppBilling. Each call connects, does its work and
    /// disconnects; store errors come back as a failed BillingResponse with the localized reason.
    /// A new purchase is verified by the platform's IInAppBillingVerifyPurchase.
    /// </summary>
    public class BillingService : IBillingService
    {
        public Task<BillingResponse> GetProducts(List<string> productIds, ItemType itemType)
        {
            // The products come back as a List in ResponseObject. An empty list still counts as
            // success, because only a null result fails.
            return Call(async billing => (await billing.GetProductInfoAsync(itemType, productIds.ToArray())).ToList());
        }

        public Task<BillingResponse> MakePurchase(string productId, ItemType itemType)
        {
            // A null purchase from the store becomes a failure carrying the PaymentInvalid text in
            // Call.
            return Call(async billing => await billing.PurchaseAsync(productId, itemType, DependencyService.Get<IInAppBillingVerifyPurchase>()));
        }

        public Task<BillingResponse> AcknowledgePurchase(string purchaseToken)
        {
            // The token is returned only so that a success carries a non-null result.
            return Call(async billing => await billing.FinalizePurchaseAsync(purchaseToken) ? purchaseToken : throw new InAppBillingPurchaseException(PurchaseError.NotOwned));
        }

        public Task<BillingResponse> ConsumeProduct(string productId, string purchaseToken)
        {
            return Call(async billing => await billing.ConsumePurchaseAsync(productId, purchaseToken) ? productId : throw new InAppBillingPurchaseException(PurchaseError.NotOwned));
        }

        public Task<BillingResponse> GetPurchases(ItemType itemType)
        {
            return Call(async billing => (await billing.GetPurchasesAsync(itemType)).ToList());
        }

        private static async Task<BillingResponse> Call(Func<InAppBillingStore, Task<object>> work)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // A false connect returns at once, and the finally block still disconnects.
                if (!await billing.ConnectAsync())
                    return new BillingResponse { IsSuccess = false, ErrorMessage = AppResources.Billing_AppStoreUnavailable };
                var result = await work(billing);
                // Example: when the lambda returns null, IsSuccess is false and ErrorMessage is
                // the PaymentInvalid text. Any non-null result succeeds with no message.
                return new BillingResponse { IsSuccess = result != null, ResponseObject = result, ErrorMessage = result == null ? AppResources.Billing_PaymentInvalid : null };
            }
            catch (InAppBillingPurchaseException ex)
            {
                return new BillingResponse { IsSuccess = false, ErrorMessage = Message(ex.PurchaseError) };
            }
            catch (Exception ex)
            {
                // Exceptions that are not purchase errors pass on their own Message, which is not
                // localized.
                return new BillingResponse { IsSuccess = false, ErrorMessage = ex.Message };
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        private static string Message(PurchaseError error)
        {
            switch (error)
            {
                case PurchaseError.AppStoreUnavailable: return AppResources.Billing_AppStoreUnavailable;
                case PurchaseError.BillingUnavailable: return AppResources.Billing_BillingUnavailable;
                case PurchaseError.NotOwned: return AppResources.Billing_NotOwned;
                case PurchaseError.PaymentInvalid: return AppResources.Billing_PaymentInvalid;
                case PurchaseError.PaymentNotAllowed: return AppResources.Billing_PaymentNotAllowed;
                case PurchaseError.UserCancelled: return AppResources.Billing_UserCanceled;
                // A purchase error without a localized text falls back to its enum name.
                default: return error.ToString();
            }
        }
    }
}
