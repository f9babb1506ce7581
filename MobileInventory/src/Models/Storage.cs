/*
 * SQLite row for a named storage; sqlite-net assigns StorageId on insert.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class Storage
    {
        [PrimaryKey, AutoIncrement]
        public int StorageId { get; set; }
        public string Name { get; set; }
    }
}
