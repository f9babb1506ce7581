using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The named elements the layout (ListAddPage.Layout) makes, and the loader it names for the stock
    /// change chips (ListAddPage.StockChangeTemplate).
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
