/*
 * Pairs a field name with a flag saying whether it is used.
 */
namespace MobileInventory.Models
{
    public class ItemField
    {
        public string FieldName { get; set; }
        public bool IsUsed { get; set; }
    }
}
