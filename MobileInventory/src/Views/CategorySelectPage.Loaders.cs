namespace MobileInventory.Views
{
    /// <summary>
    /// The loader the layout (CategorySelectPage.Layout) names for its item template (CategorySelectPage.ItemTemplate).
    /// </summary>
    public partial class CategorySelectPage
    {
        private sealed class CategoryItemTemplateLoader
        {
            internal CategorySelectPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.LoadCategoryItemTemplate();
        }
    }
}
