/*
 * Pairs a field name with an integer position and has no logic or validation of its own.
 */
namespace MobileInventory.ViewModels
{
    public class ItemsCardFieldOrder
    {
        public string FieldName { get; set; }
        public int Order { get; set; }
    }
}
