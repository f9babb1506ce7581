/*
 * Pairs a field name with a flag saying whether it is shown.
 */
namespace MobileInventory.Models
{
    public class ItemsCardField
    {
        public string FieldName { get; set; }
        public bool IsShown { get; set; }
    }
}
