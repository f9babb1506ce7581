// Stand-in for Plugin.InAppBilling's InAppBillingSecurity: no decoder. TransformString hands its text back as it is,
// and VerifyPurchase always refuses.
namespace Plugin.InAppBilling.InAppBillingImplementation
{
    public static class InAppBillingSecurity
    {
        public static string TransformString(string key, int i) => key;

        public static bool VerifyPurchase(string publicKey, string signedData, string signature) => false;
    }
}
