namespace MobileInventory.Services
{
    /// <summary>
    /// Result of a store call made through IBillingService. ResponseObject holds what the store
    /// returned (products or purchases) and ErrorMessage the localized reason of a failure.
    /// </summary>
    public class BillingResponse
    {
        public bool IsSuccess { get; set; }
        public object ResponseObject { get; set; }
        public string ErrorMessage { get; set; }
    }
}
