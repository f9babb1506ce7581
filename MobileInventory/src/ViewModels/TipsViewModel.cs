using System.Collections.Generic;
using MobileInventory.Resources;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The four first-run tip cards: lists, counting a list's items, the item catalogue and export.
    /// </summary>
    public class TipsViewModel
    {
        public List<TipDisplay> Tips { get; } = new List<TipDisplay>
        {
            new TipDisplay { Id = "1", Title = AppResources.Lists, Description = AppResources.TipListsText },
            new TipDisplay { Id = "2", Title = AppResources.ListItems, Description = AppResources.TipListItemsText },
            new TipDisplay { Id = "3", Title = AppResources.Items, Description = AppResources.TipItemsText },
            new TipDisplay { Id = "4", Title = AppResources.Export, Description = AppResources.TipExportText }
        };
    }
}
