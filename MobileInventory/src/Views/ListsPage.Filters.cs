/*
 * Applies the chosen filters to the page's ListsViewModel, then sets the filter toolbar icon to a
 * light or solid font depending on whether any filter is set, and closes the topmost modal page.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.ViewModels;
using MobileInventory.Helpers;
using MobileInventory.Resources;
using Xamarin.Essentials;
using Syncfusion.XlsIO;
using MobileInventory.Services;
using Syncfusion.XForms.Buttons;

namespace MobileInventory.Views
{
    public partial class ListsPage : ContentPage
    {
        void ApplyFilters(ListsFiltersViewModel obj)
        {
            _shouldntReloadItems = true;

            var itemsVM = BindingContext as ListsViewModel;
            itemsVM.ApplyFilters();

            // Fields 0, 3 and 4 count as unset when their value lists are empty, and fields 1 and
            // 2 when their first value is null. Show-deleted counts as unset unless some option
            // other than "No" is active.
            if (itemsVM.FilterFields?[0]?.Value?.Count == 0
                    && itemsVM.FilterFields?[1]?.Value?[0] == null
                    && itemsVM.FilterFields?[2]?.Value?[0] == null
                    && itemsVM.FilterFields?[3]?.Value?.Count == 0
                    && itemsVM.FilterFields?[4]?.Value?.Count == 0
                    && itemsVM.ShowDeleted.Where(s => s.Name != AppResources.ShowDeleted_No && s.IsActive).FirstOrDefault() == null)
            {
                filterToolbarItem.FontFamily = (string)Application.Current.Resources["FontAwesomeLight"];
            }
            else
            {
                filterToolbarItem.FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"];
            }

            // Closes the topmost modal page.
            Navigation.PopModalAsync();
        }
    }
}
