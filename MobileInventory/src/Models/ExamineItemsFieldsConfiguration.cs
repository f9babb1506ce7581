/*
 * SQLite row holding a field configuration as a single string in ConfigurationJson.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class ExamineItemsFieldsConfiguration
    {
        [PrimaryKey, AutoIncrement]
        public int ExamineItemsFieldsConfigurationId { get; set; }
        public string ConfigurationJson { get; set; }
    }
}
