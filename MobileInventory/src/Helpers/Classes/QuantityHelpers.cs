/*
 * Picks a new list item's quantity: either the item's own predefined quantity, or 1 when that is
 * zero, or else the global predefined quantity, according to the stored flags.
 */
namespace MobileInventory.Helpers.Classes
{
    public static class QuantityHelpers
    {
        public static decimal GetListItemQuatity(bool isGtin14Barcode, decimal itemPredefinedQuantity)
        {
            if (PreferencesHelpers.GetHandleGtin14Barcodes())
            {
                // With both GTIN flags on, a GTIN-14 scan of an item whose quantity is 12 gives
                // 12, and one whose quantity is 0 gives 1, while any other barcode gets the global
                // value.
                return PreferencesHelpers.GetUseItemPredefinedQuantityOnlyGtin() ?
                    isGtin14Barcode ?
                        itemPredefinedQuantity != 0 ?
                            itemPredefinedQuantity : 1 : PreferencesHelpers.GetPredefinedQuantity() : PreferencesHelpers.GetUseItemPredefinedQuantity() ?
                        itemPredefinedQuantity != 0 ?
                            itemPredefinedQuantity : 1 : PreferencesHelpers.GetPredefinedQuantity();
            }
            else
            {
                // The GTIN-only flag is not consulted in this branch.
                return PreferencesHelpers.GetUseItemPredefinedQuantity() ?
                    itemPredefinedQuantity != 0 ?
                        itemPredefinedQuantity : 1 : PreferencesHelpers.GetPredefinedQuantity();
            }
        }
    }
}
