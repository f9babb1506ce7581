/*
 * Holds a table name and counter, the columns of SQLite's sqlite_sequence table.
 */
namespace MobileInventory.Data.SQLiteServices
{
    public class SQLiteSequence
    {
        public string name { get; set; }
        public int seq { get; set; }
    }
}
