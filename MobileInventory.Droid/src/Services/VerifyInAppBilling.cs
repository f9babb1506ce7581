/*
 * Checks a store purchase for the billing plugin. Each of the three stored strings below is run
 * through InAppBillingSecurity.TransformString with its own index, and the results are joined in
 * order into one key. That key is used to verify the signed data against its signature, and any
 * exception is reported as false.
 */
using System;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.InAppBillingImplementation;

namespace MobileInventory.Droid.Services
{
    public class VerifyInAppBilling : Plugin.InAppBilling.IInAppBillingVerifyPurchase
    {
        #region "Encription"

        /// <summary>
        /// Kept only in transformed form; each part must pass through TransformString with its
        /// matching index before use.
        /// </summary>
        private const string key1 = @"LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@uxx2[PMJ4LkUe`hlh.VthpxEquCu*rofF@4m.g*uxv5dR43w[PO0M75oYCgMO7T.MQ7cB.`iX[cK5oOoD51mLl";
        private const string key2 = @"DfQ@ksgG`2X4LMC;DVHwRlUG@2WmN[sQJTAz-muu5VOWGPMnzrr)kr5L3x{r{w7I`Iv1rIojHhzgj:Gsw11p1TCphZPmKVdCJ5e`7kQV{XVM3XvOmc`n1FTD3GgaQ:35X4";
        private const string key3 = @"Oyq3{5oO`FdG``grD{iSN41jl,540oke(@k3lPvg,i`Lhkw4H4(ABF,zRb4{UWDHW@NHFh,L44:GhHfAQIf3a(Y[5sZZUqDPogEgVYmyyU6VJp`z:yeS1og5t{DVHRJGBRBA";

        #endregion

        /// <summary>
        /// Verify Purchase implementation
        /// </summary>
        public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            bool flag = false;
            try
            {
                string k1 = InAppBillingSecurity.TransformString(key1, 1);
                string k2 = InAppBillingSecurity.TransformString(key2, 2);
                string k3 = InAppBillingSecurity.TransformString(key3, 3);
                // The parts are joined in key1, key2, key3 order; joining them in another order
                // yields a different key.
                flag = InAppBillingSecurity.VerifyPurchase(k1 + k2 + k3, signedData, signature);
            }
            catch (Exception)
            {
                flag = false;
            }

            // The check runs synchronously, so its result is wrapped in an already completed task.
            return Task.FromResult(flag);
        }
    }
}
