namespace MobileInventory.Views
{
    /// <summary>
    /// The row template the layout (StoragesPage.2) names: uc, StoragesPage.3's, with the page it
    /// reads.
    /// </summary>
    public partial class StoragesPage
    {
        private object LoadDataTemplate() => new uc { root = this }.LoadDataTemplate();

        private sealed partial class uc
        {
            internal StoragesPage root;
        }
    }
}
