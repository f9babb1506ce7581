/*
 * Value of one custom field for one list item, keyed by ListItemId; its own key property is named
 * ItemCustomFieldId.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class ListItemCustomField
    {
        [PrimaryKey, AutoIncrement]
        public int ItemCustomFieldId { get; set; }
        public int ListItemId { get; set; }
        public int CustomFieldId { get; set; }
        public string Value { get; set; }
    }
}
