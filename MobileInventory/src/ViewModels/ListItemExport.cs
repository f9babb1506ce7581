/*
 * Pairs a list item with a decimal quantity for export.
 */
using static System.Net.Mime.MediaTypeNames;

namespace MobileInventory.ViewModels
{
    public class ListItemExport
    {
        public decimal ItemQuantity { get; set; }
        public Models.ListItem ListItem { get; set; }
    }
}
