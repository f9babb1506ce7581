/*
 * SQLite row holding a field name, a name and an IsSelected flag.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class ScannerSearchByField
    {
        [PrimaryKey, AutoIncrement]
        public int ScannerSearchByFieldId { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
