namespace MobileInventory.Views
{
    /// <summary>
    /// The item template the layout (TagSelectPage.2) names: TagSelectPage.3's.
    /// </summary>
    public partial class TagSelectPage
    {
        private object LoadTagTemplate() => CreateTagItemTemplate().CreateContent();
    }
}
