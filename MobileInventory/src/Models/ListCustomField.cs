/*
 * Value of one custom field for one list, linked by ListId and CustomFieldId and stored as text;
 * all members are preserved from linker stripping.
 */
using SQLite;

namespace MobileInventory.Models
{
    [Preserve(AllMembers = true)]
    public class ListCustomField
    {
        [PrimaryKey, AutoIncrement]
        public int ListCustomFieldId { get; set; }
        public int ListId { get; set; }
        public int CustomFieldId { get; set; }
        public string Value { get; set; }
    }
}
