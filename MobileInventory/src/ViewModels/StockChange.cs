/*
 * Four stock change kinds: add, subtract, no change and new stock.
 */
namespace MobileInventory.ViewModels
{
    public enum StockChange
    {
        Add,
        Subtract,
        NoChange,
        NewStock
    }
}
