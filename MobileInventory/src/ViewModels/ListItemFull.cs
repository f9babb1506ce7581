using System;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Flat list item record joined with its item and category; Stock and PredefinedQuantity are null
    /// when the item is no longer in the catalogue.
    /// </summary>
    public class ListItemFull
    {
        public int ListItemId { set; get; }
        public String Name { set; get; }
        public String Barcode { set; get; }
        public String Code { set; get; }
        public decimal Price { set; get; }
        public decimal Quantity { set; get; }
        public String ImagePath { set; get; }
        public String Category { set; get; }
        public String Tags { set; get; }
        public String MeasurementUnit { set; get; }
        public String Note { set; get; }
        public decimal? Stock { set; get; }
        public decimal? PredefinedQuantity { set; get; }
    }
}
