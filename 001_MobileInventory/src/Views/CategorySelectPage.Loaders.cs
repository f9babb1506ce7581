namespace MobileInventory.Views
{
    /// <summary>
    /// The loader the layout (CategorySelectPage.2) names for its item template (CategorySelectPage.3).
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
