namespace MobileInventory.Views
{
    /// <summary>
    /// The item template the layout (TagSelectPage.Layout) names: TagSelectPage.ItemTemplate's.
    /// </summary>
    public partial class TagSelectPage
    {
        private object LoadTagTemplate() => CreateTagItemTemplate().CreateContent();
    }
}
