/*
 * Plain data holder for one item record: identity, name and codes, stock, price, unit, note,
 * category, tags, image path and a predefined quantity, all as settable properties with no logic.
 */
using System;

namespace MobileInventory.ViewModels
{
    public class ItemFull
    {
        public int ItemId { set; get; }
        public String Name { set; get; }
        public String Barcode { set; get; }
        public String Code { set; get; }
        public decimal Stock { set; get; }
        public decimal Price { set; get; }
        public String MeasurementUnit { set; get; }
        public String Note { set; get; }
        /// <summary>
        /// Nullable, so an item can have no category id; the Category text is kept in a separate
        /// property.
        /// </summary>
        public int? CategoryId { set; get; }
        public String Category { set; get; }
        public String Tags { set; get; }
        public String ImagePath { set; get; }
        public Decimal PredefinedQuantity { set; get; }
        
    }
}
