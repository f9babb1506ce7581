using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The named elements the layout (ListAddPage.2) makes, and the loader it names for the stock
    /// change chips (ListAddPage.3).
    /// </summary>
    public partial class ListAddPage
    {
        private ListAddPage ListAdd;
        private Entry nameEntry;
        private Editor noteEntry;
        private StackLayout customFieldsStackLayout;

        private sealed class StockChangeTypeTemplate
        {
            internal ListAddPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.CreateStockChangeTypeTemplate().CreateContent();
        }
    }
}
