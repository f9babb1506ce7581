namespace MobileInventory.Views
{
    /// <summary>
    /// The page's name and the card templates the layout (PurchaseOptionsPage.3) names: the product
    /// card (PurchaseOptionsPage.7) and the subscription card (PurchaseOptionsPage.9).
    /// </summary>
    public partial class PurchaseOptionsPage
    {
        private PurchaseOptionsPage PurchaseOptions;

        private object LoadProductTemplate() => LoadDataTemplate();

        private object LoadSubscriptionTemplate() => CreatePurchaseOptionTemplate().CreateContent();
    }
}
