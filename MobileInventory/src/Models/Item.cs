/*
 * SQLite row for a stock item with identity, price, stock levels, an optional category, tags,
 * storage and image path.
 */
using SQLite;

namespace MobileInventory.Models
{
    public class Item
    {
        [PrimaryKey, AutoIncrement]
        public int ItemId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Indexed, so queries filtering on Barcode can use an index instead of scanning the whole
        /// table.
        /// </summary>
        [Indexed]
        public string Barcode { get; set; }
        public string MeasurementUnit { get; set; }
        public decimal Price { get; set; }
        public string Note { get; set; }
        public decimal Stock { get; set; }
        public decimal PredefinedStock { get; set; }
        /// <summary>
        /// Nullable: an item may have no category.
        /// </summary>
        public int? CategoryId { get; set; }
        public string Tags { get; set; }
        public int StorageId { get; set; }
        public string ImagePath { get; set; }
        public decimal PredefinedQuantity { get; set; }
    }
}
