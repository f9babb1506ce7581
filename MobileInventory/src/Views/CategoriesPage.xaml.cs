/*
 * Code-behind for a Xamarin.Forms page that lists categories, driven almost entirely by
 * MessagingCenter messages. The constructor binds a CategoriesViewModel and subscribes to messages
 * from that view model, the context-menu and selection-options popups, CategoryAddViewModel and
 * AppShell. The handlers navigate, show errors, or copy the view model's multi-selection state
 * into the collection view and the system chrome. While anything is selected, the nav bar is
 * hidden and the status bar is dim gray. The selectedCategory field carries the row chosen for the
 * context menu to the edit and delete handlers. CleanUp removes all fourteen subscriptions and
 * runs on back navigation, on both AppShell exit messages and on the view model's exit message.
 */
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesPage : ContentPage
    {
        /// <summary>
        /// Row whose context menu was opened last, set in contextMenuButton_Clicked and read by the
        /// context-menu edit and delete handlers; it is not cleared after use.
        /// </summary>
        private CategoryDisplay selectedCategory;

        public CategoriesPage()
        {
            // The view model is assigned before InitializeComponent, so XAML bindings see it as
            // soon as the controls are built.
            BindingContext = new CategoriesViewModel();
            InitializeComponent();

            MessagingCenter.Subscribe<CategoriesViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            MessagingCenter.Subscribe<CategoriesViewModel>(this, "GoToCategoryAddPage", async (obj) =>
            {
                // IsNavigating is reset only after the push has completed.
                await Navigation.PushAsync(new CategoryAddPage());
                (BindingContext as CategoriesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<CategoriesViewModel, int>(this, "GoToCategoryEdit", async (obj, categoryId) =>
            {
                await Navigation.PushAsync(new CategoryAddPage(categoryId));
                (BindingContext as CategoriesViewModel).IsNavigating = false;
            });

            MessagingCenter.Subscribe<CategoriesViewModel>(this, "CategoriesDeselectAllItems", (obj) =>
            {
                // Leaves selection mode: restores the nav bar and the default status bar color.
                // That resource is stored as OnPlatform<Color>, so it is cast twice to get the
                // platform value.
                categoriesCollectionView.SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });

            MessagingCenter.Subscribe<CategoriesViewModel, CategoryDisplay>(this, "CategoriesSelectItem", (obj, item) =>
            {
                // The count is checked before the add, so the chrome switches to selection mode
                // only on the transition from zero to one selected item.
                if (categoriesCollectionView.SelectedItems.Count == 0)
                {
                    Shell.SetNavBarIsVisible(this, false);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }

                categoriesCollectionView.SelectedItems.Add(item);
            });

            MessagingCenter.Subscribe<CategoriesViewModel, CategoryDisplay>(this, "CategoriesDeselectItem", (obj, item) =>
            {
                categoriesCollectionView.SelectedItems.Remove(item);
                // Removing the last selected item leaves selection mode, so both view-model flags
                // and the chrome are reset together.
                if (categoriesCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as CategoriesViewModel).IsSelection = false;
                    (BindingContext as CategoriesViewModel).NotSelection = true;
                    Shell.SetNavBarIsVisible(this, true);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditCategoryTapped", (obj) =>
            {
                // Guards against a context menu whose lookup found no category; the push is not
                // awaited.
                if (selectedCategory != null)
                {
                    Navigation.PushAsync(new CategoryAddPage(selectedCategory.CategoryId));
                }
            });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteCategoryTapped", (obj) =>
            {
                if (selectedCategory != null)
                {
                    (this.BindingContext as CategoriesViewModel).DeleteCategory(selectedCategory.CategoryId.Value);
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "CategoriesSelectAllItems", (obj) =>
            {
                // Only unselected items are toggled, so already-selected ones are not flipped off.
                // For example, 5 items with 2 selected give 3 ToggleSelection calls.
                foreach (var item in categoriesCollectionView.ItemsSource)
                {
                    if (!(item as CategoryDisplay).IsSelected)
                    {
                        (BindingContext as CategoriesViewModel).ToggleSelection(item as CategoryDisplay);
                    }
                }
            });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "CategoriesDeselectAllItemsSelection", (obj) =>
            {
                // Mirror of select-all: only selected items are toggled, which clears every
                // selection.
                foreach (var item in categoriesCollectionView.ItemsSource)
                {
                    if ((item as CategoryDisplay).IsSelected)
                    {
                        (BindingContext as CategoriesViewModel).ToggleSelection(item as CategoryDisplay);
                    }
                }
            });

            // Sent after an add or edit, so the list is reloaded and the add page is popped back
            // to this one.
            MessagingCenter.Subscribe<CategoryAddViewModel>(this, "ReloadCategoriesList", (obj) =>
            {
                (BindingContext as CategoriesViewModel).LoadCategories();
                Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });

            MessagingCenter.Subscribe<CategoriesViewModel>(this, "CleanUpAndExit", async (obj) =>
            {
                CleanUp();
                await Navigation.PopAsync();
            });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                CleanUp();
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<CategoriesViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<CategoriesViewModel>(this, "GoToCategoryAddPage");
            MessagingCenter.Unsubscribe<CategoriesViewModel, int>(this, "GoToCategoryEdit");
            MessagingCenter.Unsubscribe<CategoriesViewModel>(this, "CategoriesDeselectAllItems");
            MessagingCenter.Unsubscribe<CategoriesViewModel, CategoryDisplay>(this, "CategoriesSelectItem");
            MessagingCenter.Unsubscribe<CategoriesViewModel, CategoryDisplay>(this, "CategoriesDeselectItem");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditCategoryTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteCategoryTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "CategoriesSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "CategoriesDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<CategoryAddViewModel>(this, "ReloadCategoriesList");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<CategoriesViewModel>(this, "CleanUpAndExit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");

            // Forces a garbage collection right after the subscriptions are dropped.
            GC.Collect();
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            // CleanUp runs before the base handler, so the subscriptions are gone whether or not
            // the base handler consumes the back press.
            return base.OnBackButtonPressed();
        }

        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // Reads the id from the first child Label of the button's grandparent Grid, so the row
            // template must keep the id label there. If parsing fails, TryParse yields 0.
            int.TryParse(((((sender as Button)
                       .Parent.Parent as Grid)
                       .Children[0] as Label).Text), out var selectedCategoryId);

            // Matches the parsed id against the loaded categories; with no match, selectedCategory
            // becomes null and no popup opens.
            this.selectedCategory = (this.BindingContext as CategoriesViewModel)
                .Categories
                .Where(l => l.CategoryId == selectedCategoryId)
                .FirstOrDefault();

            if (selectedCategory != null)
            {
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedCategory, SenderItemType.Category));
            }
        }

        private async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // Deletion happens only when the user answers Yes. Selection is then cleared and the
            // chrome restored here directly, not through the deselect messages.
            if (await DisplayAlert(
                AppResources.Delete,
                string.Format(AppResources.DeleteSelected, AppResources.Categories.ToLower()),
                AppResources.Yes,
                AppResources.No))
            {
                (this.BindingContext as CategoriesViewModel).DeleteSelectedCategories();
                this.categoriesCollectionView.SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // Tells the popup whether every category is already selected. With 4 of 4 selected,
            // selectAll is true; with 3 of 4, it is false. The two branches differ only in this
            // flag.
            if (categoriesCollectionView.SelectedItems.Count == (BindingContext as CategoriesViewModel).Categories.Count)
            {
                bool selectAll = true;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.Category));
            }
            else
            {
                bool selectAll = false;
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(selectAll, SenderItemType.Category));
            }
        }
    }
}
