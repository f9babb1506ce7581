/*
 * Event handlers and the appearing override for the lists page, all working through the
 * ListsViewModel held in BindingContext. Toolbar and empty-view buttons open the filter, add-list
 * or purchase pages or the items route, and use the view model's IsNavigating or IsBusy flag,
 * cleared after the awaited navigation, so repeat taps are ignored. OnAppearing ends selection
 * mode and loads the card layout. It reloads and refilters lists unless _shouldntReloadItems is
 * set, then recomputes the empty state. Starting and ending a search slide the navigation grid and
 * search frame in opposite directions and swap the collection view's empty view, keeping the
 * original in emptyView for restoring.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using MobileInventory.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace MobileInventory.Views
{
    public partial class ListsPage : ContentPage
    {
        private async void FilterToolbarItem_Clicked(object sender, EventArgs e)
        {
            // IsNavigating is set before the await and cleared after PushModalAsync returns, so
            // taps made while the push is in progress do nothing.
            if (!(BindingContext as ListsViewModel).IsNavigating)
            {
                (BindingContext as ListsViewModel).IsNavigating = true;

                ListsViewModel listsViewModel = (BindingContext as ListsViewModel);

                listsViewModel.SetInitialFilters();

                // Each option list holds the distinct non-empty values of one property across
                // ListsList, sorted; for example users "b", "a", "" and "a" give ["a", "b"].
                List<string> filterStockChange = listsViewModel.ListsList
                    .GroupBy(l => l.StockChange).Where(l => !string.IsNullOrEmpty(l.Key)).OrderBy(l => l.Key)
                    .Select(l => l.Key).ToList();

                List<string> filterUser = listsViewModel.ListsList
                    .GroupBy(l => l.User).Where(l => !string.IsNullOrEmpty(l.Key)).OrderBy(l => l.Key)
                    .Select(l => l.Key).ToList();

                List<string> filterType = listsViewModel.ListsList
                    .GroupBy(l => l.Type).Where(l => !string.IsNullOrEmpty(l.Key)).OrderBy(l => l.Key)
                    .Select(l => l.Key).ToList();

                await Navigation.PushModalAsync(new ListsFiltersPage(
                    listsViewModel.SortFields,
                    listsViewModel.SortOrders,
                    listsViewModel.ShowDeleted,
                    listsViewModel.FilterFields,
                    filterStockChange,
                    filterUser,
                    filterType));

                (BindingContext as ListsViewModel).IsNavigating = false;
            }
        }

        private void OpenFlyoutButton_Clicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        private async void EmptyViewAddItemsButton_Clicked(object sender, EventArgs e)
        {
            // IsBusy stays true until GoToAsync completes, so a second tap during navigation
            // returns here.
            if ((BindingContext as ListsViewModel).IsBusy)
            {
                return;
            }
            else
            {
                (BindingContext as ListsViewModel).IsBusy = true;
            }

            await Shell.Current.GoToAsync("//items");

            (BindingContext as ListsViewModel).IsBusy = false;
        }

        private async void EmptyViewCreateListButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ListsViewModel).IsBusy)
            {
                return;
            }

            (BindingContext as ListsViewModel).IsBusy = true;

            // In limited mode the count of loaded lists is checked against App.ListsLimit; with a
            // limit of 3 and 3 lists, the alert is shown instead of ListAddPage.
            if (App.IsLimited && (BindingContext as ListsViewModel).ListsList.Count >= App.ListsLimit)
            {
                bool? answer = await DisplayAlert(AppResources.LimitedAccess, string.Format(AppResources.ListsLimitReachedText, App.ListsLimit), AppResources.BuyLicense.ToUpper(), AppResources.Cancel.ToUpper());

                // The nullable answer is true only when the first, buy-license button is chosen;
                // Cancel just clears IsBusy.
                if (answer == true)
                {
                    await Navigation.PushAsync(new PurchaseOptionsPage());
                }

                (BindingContext as ListsViewModel).IsBusy = false;
            }
            else
            {
                await Navigation.PushAsync(new ListAddPage(null));
                (BindingContext as ListsViewModel).IsBusy = false;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Leaving selection mode first means the page never reappears with a selection still
            // active.
            if ((BindingContext as ListsViewModel).IsSelection)
            {
                (BindingContext as ListsViewModel).ExecuteEndSelectionCommand();
            }

            await (BindingContext as ListsViewModel).LoadListsCardFieldsCustomLayout();

            // _shouldntReloadItems skips the reload and refilter for one appearance only, because
            // it is reset here, so the next appearance reloads.
            if (_shouldntReloadItems == false)
            {
                await (BindingContext as ListsViewModel).LoadLists();

                (BindingContext as ListsViewModel).ApplyFilters();
            }
            else
            {
                _shouldntReloadItems = false;
            }

            (BindingContext as ListsViewModel).IsListsAndItemsEmpty = await (BindingContext as ListsViewModel).CheckIfListAndItemsEmpty();
        }

        private async void BuyLicenseCustomButtonFixedFont_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PurchaseOptionsPage());
        }

        private async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            // Raising the frame puts it above the other grid children before it slides in.
            mainGrid.RaiseChild(searchFrame);

            // A frame resting at 0 is first moved just past the right edge so it slides in; with
            // Width 400 it starts at 401.
            if (searchFrame.TranslationX == 0)
            {
                searchFrame.TranslationX = Width + 1;
            }

            (BindingContext as ListsViewModel).IsSearch = true;

            // Both 300 ms linear animations run together: the navigation grid moves up 100 while
            // the frame slides to 0.
            await Task.WhenAll(
                navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear)
                );

            searchEntry.Focus();

            // The current empty view is kept so EndSearchButton_Clicked can put it back.
            emptyView = listsCollectionView.EmptyView;

            listsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty,
                AppResources.List);

            Shell.SetTabBarIsVisible(this, false);
        }

        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();

            // Reverses the start animation, sending the frame back past the right edge and the
            // grid back to 0.
            await Task.WhenAll(
                searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                );

            (BindingContext as ListsViewModel).IsSearch = false;
            (BindingContext as ListsViewModel).SearchText = null;

            listsCollectionView.EmptyView = emptyView;

            // Lowering the frame keeps it from covering the grid's other children after it slides
            // out.
            mainGrid.LowerChild(searchFrame);

            Shell.SetTabBarIsVisible(this, true);
        }

        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            // Focus keeps the keyboard on the entry while setting SearchText to null clears the
            // query.
            searchEntry.Focus();
            (BindingContext as ListsViewModel).SearchText = null;
        }
    }
}
