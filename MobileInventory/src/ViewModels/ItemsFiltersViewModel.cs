using System.Collections.Generic;
using MobileInventory.Helpers;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The items' sort and category/tag filters: the same screen as the list detail filters.
    /// </summary>
    public class ItemsFiltersViewModel : ListDetailFiltersViewModel
    {
        public ItemsFiltersViewModel(List<SortField> sortFields, List<SortField> sortOrders, List<FilterField> filterFields, List<string> categories, List<string> tags)
            : base(sortFields, sortOrders, filterFields, categories, tags)
        {
        }
    }
}
