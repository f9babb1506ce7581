using MobileInventory.Helpers.Controls;
using MobileInventory.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Views
{
    /// <summary>
    /// The loader the layout (ImportExportConfigurationSelectPage.Layout) names for its row template
    /// (ConfigurationRowTemplateLoader, ImportExportConfigurationSelectPage.RowTemplate), the fields
    /// that template reads and the named elements the layout makes.
    /// </summary>
    public partial class ImportExportConfigurationSelectPage
    {
        private ImportExportConfigurationSelectPage IEConfSelect;
        private Grid mainGrid;
        private Grid navigationGrid;
        private Frame searchFrame;
        private CustomEntry searchEntry;
        private CollectionView importExportConfigurationsCollectionView;
        private FloatingActionButton addImportExportConfigurationFab;

        private sealed class ConfigurationItemTemplateLoader
        {
            internal ImportExportConfigurationSelectPage root;
            internal object[] parentValues;

            /// <summary>
            /// The row finds the page by its name, so the page's name is registered first.
            /// </summary>
            internal object LoadDataTemplate()
            {
                if (NameScope.GetNameScope(root) == null)
                {
                    var nameScope = new NameScope();
                    NameScope.SetNameScope(root, nameScope);
                    ((INameScope)nameScope).RegisterName("IEConfSelect", root);
                }
                return new ConfigurationRowTemplateLoader { root = root, parentValues = parentValues }.LoadDataTemplate();
            }
        }

        private sealed partial class ConfigurationRowTemplateLoader
        {
            internal ImportExportConfigurationSelectPage root;
            internal object[] parentValues;
        }
    }
}
