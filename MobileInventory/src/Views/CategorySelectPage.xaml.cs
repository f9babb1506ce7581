using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileInventory.ViewModels;
using MobileInventory.Resources;

namespace MobileInventory.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CategorySelectPage
	{
        /// <summary>
        /// CONSTRUCTOR FOR PAGE
        /// </summary>
        /// <param name="currentSelection">Categories that are already selected</param>
        /// <param name="categoriesToDisplay">Categories to show in the list</param>
        public CategorySelectPage(List<CategoryDisplay> currentSelection, List<string> categoriesToDisplay = null)
		{
            // The binding context is set before InitializeComponent, so the XAML bindings see the
            // view model when they are first built.
            BindingContext = new CategorySelectViewModel(currentSelection, categoriesToDisplay);

            InitializeComponent();

            MessagingCenter.Subscribe<CategorySelectViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });

            // A category added from the select screen reloads the list with a null argument, then
            // pops the top modal.
            MessagingCenter.Subscribe<CategoryAddViewModel>(this, "ReloadCategoriesListFromSelect", (obj) =>
            {
                (BindingContext as CategorySelectViewModel).LoadCategories(null);
                Navigation.PopModalAsync();
            });

            // Removing the last selected item turns off IsSelection. Removing an item that is not
            // selected changes nothing.
            MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "RemoveTappedFromSelected", (obj, tappedItem) =>
            {
                categoriesCollectionView.SelectedItems.Remove(tappedItem);
                if (categoriesCollectionView.SelectedItems.Count == 0)
                {
                    (BindingContext as CategorySelectViewModel).IsSelection = false;
                }
            });

            // After the Add the count is always at least one, so this branch always shows the
            // select button.
            MessagingCenter.Subscribe<CategorySelectViewModel, CategoryDisplay>(this, "AddTappedToSelected", (obj, tappedItem) =>
            {
                categoriesCollectionView.SelectedItems.Add(tappedItem);
                if (categoriesCollectionView.SelectedItems.Count > 0)
                {
                    (BindingContext as CategorySelectViewModel).IsSelectButtonVisible = true;
                }
            });

            // The view model can ask the page to drop its subscriptions, for example when it
            // closes the page itself.
            MessagingCenter.Subscribe<CategorySelectViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
            });
        }


        /// <summary>
        /// Cleans up MessagingCenter instances and calls collect on garbage collection
        /// </summary>
        private void CleanUp()
        {
            // Each Unsubscribe must match the sender type, argument type and message name of its
            // Subscribe, or that subscription stays registered.
            MessagingCenter.Unsubscribe<CategorySelectViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<CategoryAddViewModel>(this, "ReloadCategoriesListFromSelect");
            MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "RemoveTappedFromSelected");
            MessagingCenter.Unsubscribe<CategorySelectViewModel, CategoryDisplay>(this, "AddTappedToSelected");
            MessagingCenter.Unsubscribe<CategorySelectViewModel>(this, "CleanUpOnClose");
            GC.Collect();
        }


        /// <summary>
        /// Closes the modal
        /// </summary>
        /// <param name="sender">Close button from page</param>
        /// <param name="e">UI Interaction</param>
        private async void CloseCategorySelectButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            await Navigation.PopModalAsync();
        }


		/// <summary>
        /// Pushes the add category modal
        /// </summary>
        /// <param name="sender">Add category button from page</param>
        /// <param name="e">UI Interaction</param>
		private void AddCategoryButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new CategoryAddPage(null, true));
        }


        /// <summary>
        /// Start Search Animations
        /// </summary>
        /// <param name="sender">Start Search From Modal</param>
        /// <param name="e">UI Interaction</param>
        private async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            // Raised first so the frame slides in above the list and navigation bar; the
            // end-search handler lowers it again once it is back off screen.
            mainGrid.RaiseChild(searchFrame);
            if (searchFrame.TranslationX == 0)
            {
                // A frame still at 0 would appear in place with no slide, so it is parked one
                // pixel past the page's right edge and then animated from there to 0.
                searchFrame.TranslationX = Width + 1;
            }
            (BindingContext as CategorySelectViewModel).IsSearch = true;
            // Both animations run together over 300 ms, so the navigation bar moves up 100 units
            // while the search frame slides in.
            await Task.WhenAll(
                        navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                        searchFrame.TranslateTo(0, 0, 300, Easing.Linear));
            searchEntry.Focus();
            categoriesCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.Category);
        }


        /// <summary>
        /// Ends Search Animation
        /// </summary>
        /// <param name="sender">Back_Tapped from Modal</param>
        /// <param name="e">UI Interaction</param>
        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();
            // The frame goes back to Width + 1, the same off-screen start used when search begins,
            // so the next search slides in again.
            await Task.WhenAll(
                        searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                        navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
                    );
            (BindingContext as CategorySelectViewModel).IsSearch = false;
            (BindingContext as CategorySelectViewModel).SearchText = null;
            categoriesCollectionView.EmptyView = AppResources.NoCategoriesInDb;
            // Lowered only after the animation finishes, so the frame stays on top while it slides
            // out.
            mainGrid.LowerChild(searchFrame);
        }


        /// <summary>
        /// Clears search entry field.
        /// </summary>
        /// <param name="sender">Clear entry button from search field</param>
        /// <param name="e">UI Interaction</param>
        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as CategorySelectViewModel).SearchText = null;
        }

        private void SelectButton_Clicked(object sender, EventArgs e)
        {
            // Only sends the selection. The page does not close itself here; the receiver of
            // "CategoriesSelected" must handle that.
            MessagingCenter.Send<CategorySelectPage, List<CategoryDisplay>>(this, "CategoriesSelected", (BindingContext as CategorySelectViewModel).SelectedCategoriesList);
        }

        /// <summary>
        /// Closes the Modal or terminates search
        /// </summary>
        /// <returns>true while searching, otherwise the base result</returns>
        protected override bool OnBackButtonPressed()
        {
            // While searching, back only leaves search mode and returns true, which keeps the
            // modal open. The frame is animated out as with the end-search button.
            if((BindingContext as CategorySelectViewModel).IsSearch)
            {
                EndSearchButton_Clicked(this, EventArgs.Empty);
                return true;
            }
            // Subscriptions are removed before the page goes away, so later messages do not reach
            // a closed page.
            CleanUp();
            return base.OnBackButtonPressed();
        }

        protected async override void OnAppearing()
        {
            // Fixes status bar color when navigating back from modal
            base.OnAppearing();

            if (Device.RuntimePlatform == "iOS")
            {
                // The short delay gives the returning page time to settle before the status bar
                // color is set, so the change is not overridden.
                await Task.Delay(100);
                DependencyService.Get<Services.ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
