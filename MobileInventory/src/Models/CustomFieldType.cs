/*
 * Lists the value kinds a custom field can hold: text, number, date.
 */
namespace MobileInventory.Models
{
    public enum CustomFieldType
    {
        Text,
        Number,
        Date
    }
}
