/*
 * SQLite row for a category; sqlite-net assigns CategoryId on insert.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class Category
    {
        [PrimaryKey, AutoIncrement]
        public int CategoryId { get; set; }
        public string Name { get; set; }
    }
}
