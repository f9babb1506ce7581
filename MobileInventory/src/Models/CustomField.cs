/*
 * SQLite row defining a user-defined field: its name, its type, its CustomFieldFor target, and
 * whether it can be filled by scanning.
 */
using System;
using SQLite;

namespace MobileInventory.Models
{
    public class CustomField
    {
        [PrimaryKey, AutoIncrement]
        public int CustomFieldId { get; set; }
        public string Name { get; set; }
        public CustomFieldType Type { get; set; }
        public CustomFieldFor CustomFieldFor { get; set; }
        public bool IsScannable { get; set; }
    }
}
