namespace MobileInventory.Views
{
    /// <summary>
    /// The loader the layout (ImportExportConfigurationSelectPage.2) names for its row template
    /// (gd, ImportExportConfigurationSelectPage.4), and the fields gd reads.
    /// </summary>
    public partial class ImportExportConfigurationSelectPage
    {
        private sealed class ConfigurationItemTemplateLoader
        {
            internal ImportExportConfigurationSelectPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => new gd { root = root, parentValues = parentValues }.LoadDataTemplate();
        }

        private sealed partial class gd
        {
            internal ImportExportConfigurationSelectPage root;
            internal object[] parentValues;
        }
    }
}
