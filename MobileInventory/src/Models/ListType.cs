/*
 * SQLite row for a list type with a name and an optional StockChange value.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class ListType
    {
        [PrimaryKey, AutoIncrement]
        public int ListTypeId { get; set; }
        public string Name { get; set; }
        public int? StockChange { get; set; }
    }
}
