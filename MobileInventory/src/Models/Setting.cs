using SQLite;

namespace MobileInventory.Models
{
    /// <summary>
    /// Application setting stored in the database as a name/value pair (such as AppVersion).
    /// </summary>
    public class Setting
    {
        [PrimaryKey, AutoIncrement]
        public int SettingId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
