/*
 * Carries one stock quantity as a decimal, with no logic of its own.
 */
namespace MobileInventory.ViewModels
{
    public class ItemStock
    {
        public decimal Stock { get; set; }
    }
}
