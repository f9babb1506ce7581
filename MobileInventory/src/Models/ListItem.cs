/*
 * SQLite row for one item entry on a list: the quantity plus the item's name, barcode, code, unit,
 * price, note, category, tags and image path, stored on the row itself next to ItemId.
 */
using SQLite;

namespace MobileInventory.Models
{
    [Preserve(AllMembers = true)]
    public class ListItem
    {
        [PrimaryKey, AutoIncrement]
        public int ListItemId { get; set; }
        public int ListId { get; set; }
        public int ItemId { get; set; }
        public decimal Quantity { get; set; }
        public string ItemName { get; set; }
        public string ItemBarcode { get; set; }
        public string ItemCode { get; set; }
        public string ItemMeasurementUnit { get; set; }
        public decimal ItemPrice { get; set; }
        public string ItemNote { get; set; }
        public int? ItemCategoryId { get; set; }
        public string ItemTags { get; set; }
        public string ItemImagePath { get; set; }
    }
}
