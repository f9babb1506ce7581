/*
 * SQLite row for a measurement unit name with an IsDefault flag.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class MeasurementUnit
    {
        [PrimaryKey, AutoIncrement]
        public int MeasurementUnitId { get; set; }
        public string Name { get; set; }        
        public bool IsDefault { get; set; }
    }
}
