/*
 * Value of one custom field for one item, linked by ItemId and CustomFieldId and stored as text.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class ItemCustomField
    {
        [PrimaryKey, AutoIncrement]
        public int ItemCustomFieldId { get; set; }
        public int ItemId { get; set; }
        public int CustomFieldId { get; set; }
        public string Value { get; set; }
    }
}
