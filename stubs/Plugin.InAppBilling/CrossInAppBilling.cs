// Stand-in for Plugin.InAppBilling's store connection. It answers unpaid: it offers the products asked for, holds no
// purchases, and a purchase is not completed. Only a test's own call (Purchases.Add) may give it a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        ItemUnavailable,
        UserCancelled,
        NotOwned,
        AlreadyOwned,
        GeneralError
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) => PurchaseError = error;

        public PurchaseError PurchaseError { get; }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingStore Current { get; } = new InAppBillingStore();
    }

    public class InAppBillingStore
    {
        /// <summary>The purchases the store holds: none, unless a test adds one.</summary>
        public List<(ItemType Type, InAppBillingPurchase Purchase)> Purchases { get; } = new List<(ItemType, InAppBillingPurchase)>();

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id, Description = "", LocalizedPrice = "" }));

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult(Purchases.Where(p => p.Type == itemType).Select(p => p.Purchase).ToList().AsEnumerable());

        /// <summary>The purchase is not completed: the store has no way to take a payment here.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null) =>
            throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);

        public Task<bool> FinalizePurchaseAsync(string purchaseToken) => Task.FromResult(Held(purchaseToken, p => p.IsAcknowledged = true));

        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken) =>
            Task.FromResult(Held(purchaseToken, p => p.ConsumptionState = ConsumptionState.Consumed));

        private bool Held(string purchaseToken, Action<InAppBillingPurchase> change)
        {
            var purchase = Purchases.Select(p => p.Purchase).FirstOrDefault(p => p.PurchaseToken == purchaseToken);
            if (purchase == null)
                return false;
            change(purchase);
            return true;
        }
    }
}
