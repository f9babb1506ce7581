using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Views
{
    /// <summary>
    /// The row template the layout (StoragesPage.Layout) names: StorageItemTemplateLoader,
    /// StoragesPage.ItemTemplate's, with the page it reads.
    /// </summary>
    public partial class StoragesPage
    {
        private object LoadDataTemplate()
        {
            // The row's commands bind through the page registered as "Storages".
            if (NameScope.GetNameScope(this) == null)
            {
                var nameScope = new NameScope();
                NameScope.SetNameScope(this, nameScope);
                ((INameScope)nameScope).RegisterName("Storages", this);
            }
            return new StorageItemTemplateLoader { root = this }.LoadDataTemplate();
        }

        private sealed partial class StorageItemTemplateLoader
        {
            internal StoragesPage root;
        }
    }
}
