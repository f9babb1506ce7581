/*
 * Names what a custom field belongs to: an item or a list.
 */
namespace MobileInventory.Models
{
    public enum CustomFieldFor
    {
        Item,
        List
    }
}
