namespace MobileInventory.Views
{
    /// <summary>
    /// The fields the list card template (ListCardTemplateLoader, ListsPage.CardTemplate.cs) reads.
    /// </summary>
    public partial class ListsPage
    {
        private sealed partial class ListCardTemplateLoader
        {
            internal ListsPage root;
            internal object[] parentValues;
        }
    }
}
