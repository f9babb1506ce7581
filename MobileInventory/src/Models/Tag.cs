/*
 * SQLite row for a tag name; sqlite-net assigns TagId on insert.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class Tag
    {
        [PrimaryKey, AutoIncrement]
        public int TagId { get; set; }
        public string Name { get; set; }
    }
}
