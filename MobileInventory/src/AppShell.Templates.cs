using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory
{
    /// <summary>
    /// The template factories InitializeComponent names, made from the template loaders of the
    /// other AppShell parts, and the fields those loaders share.
    /// </summary>
    public partial class AppShell : Shell
    {
        private object CreateFlyoutHeaderView() => new FlyoutHeaderLoader { root = this }.LoadDataTemplate();

        private object CreateFlyoutFooterView() => new ContentView();

        private object CreateMenuItemView() => CreateFlyoutRow();

        private object CreateTipsFlyoutItemView() => CreateHiddenItemTemplate().CreateContent();

        private object CreatePurchaseOptionsFlyoutItemView() => CreateHiddenItemTemplate().CreateContent();

        private object CreateLicenseCheckFailFlyoutItemView() => CreateHiddenItemTemplate().CreateContent();

        /// <summary>
        /// The data-sets menu row; the menu item is registered under its name first, as the row
        /// finds it by name.
        /// </summary>
        private object CreateDataSetsMenuItemView()
        {
            if (NameScope.GetNameScope(this) == null)
            {
                var nameScope = new NameScope();
                NameScope.SetNameScope(this, nameScope);
                ((INameScope)nameScope).RegisterName("DataSetsMenuItem", DataSetsMenuItem);
            }
            return new DataSetsMenuItemLoader { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
        }

        private sealed partial class FlyoutHeaderLoader
        {
            internal AppShell root;
        }

        private sealed partial class DataSetsMenuItemLoader
        {
            internal AppShell root;
            internal object[] parentValues;
        }

        /// <summary>
        /// The content of the data-sets expander: the list of data sets.
        /// </summary>
        private sealed class DataSetsContentLoader
        {
            internal AppShell root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.CreateDataSetsLayout();
        }
    }
}
