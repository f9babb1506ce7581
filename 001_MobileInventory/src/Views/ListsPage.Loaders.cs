namespace MobileInventory.Views
{
    /// <summary>
    /// The fields the list card template (qa, ListsPage.xaml.g.cs) reads.
    /// </summary>
    public partial class ListsPage
    {
        private sealed partial class qa
        {
            internal ListsPage root;
            internal object[] parentValues;
        }
    }
}
