using SQLite;

namespace MobileInventory.Models
{
    /// <summary>
    /// User row; SQLite-net assigns UserId on insert through AutoIncrement.
    /// </summary>
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int UserId { get; set; }
        public string Name { get; set; }
    }
}
