/*
 * A modal page for choosing tags. It builds a TagSelectViewModel from the current selection and an
 * optional list of tag names. It subscribes to MessagingCenter messages so the view model can show
 * errors, add or remove items in the collection view's selection, or request cleanup, and so the
 * tag-add flow can trigger a reload. CleanUp removes all five subscriptions and runs from the
 * close button, the select button, the hardware back button outside search, and the CleanUpOnClose
 * message. Search mode slides a search frame in from the right while sliding the navigation grid
 * up, and ending search reverses both moves.
 */
using MobileInventory.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;
using MobileInventory.Resources;
using System.Linq;
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagSelectPage : ContentPage
    {
        public TagSelectPage(List<TagDisplay> currentSelection, List<string> tagsToDisplay = null)
        {
            // BindingContext is assigned before InitializeComponent, so XAML bindings resolve
            // against the view model on first load; every handler below casts it back to
            // TagSelectViewModel.
            BindingContext = new TagSelectViewModel(currentSelection, tagsToDisplay);
            InitializeComponent();

            // show error messages when they arise
            MessagingCenter.Subscribe<TagSelectViewModel, string>(
                this, "DisplayError", async (obj, errorMessage) =>
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK));

            // add new item to tag list when we are done adding it
            MessagingCenter.Subscribe<TagAddViewModel>(
                this, "ReloadTagsListFromSelect", (obj) =>
                {
                    (BindingContext as TagSelectViewModel).LoadTags();
                    // After the tag list reloads, the topmost modal, the add page pushed by
                    // AddTagButton_Clicked, is popped and this page shows again.
                    Navigation.PopModalAsync();
                });

            // remove tapped item from selected list
            MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(
                this, "RemoveTappedFromSelected", (obj, tappedItem) =>
                {
                    tagsCollectionView.SelectedItems.Remove(tappedItem);

                    // Once removing an item leaves the selection empty, IsSelection on the view
                    // model is cleared.
                    if (tagsCollectionView.SelectedItems.Count == 0)
                    {
                        (BindingContext as TagSelectViewModel).IsSelection = false;
                    }
                });

            // add tapped item to selected list
            MessagingCenter.Subscribe<TagSelectViewModel, TagDisplay>(
                this, "AddTappedToSelected", (obj, tappedItem) =>
                {
                    tagsCollectionView.SelectedItems.Add(tappedItem);

                    // Adding an item means the selection holds at least one entry, so the select
                    // button is made visible.
                    if (tagsCollectionView.SelectedItems.Count > 0)
                    {
                        (BindingContext as TagSelectViewModel).IsSelectButtonVisible = true;
                    }
                });

            // clean up on close
            MessagingCenter.Subscribe<TagSelectViewModel>(
                this, "CleanUpOnClose", (obj) =>
                {
                    CleanUp();
                });
        }

        /// <summary>
        /// Each unsubscribe must use the same sender type, argument type and message name as its
        /// matching subscribe, or that subscription stays registered against this page.
        /// </summary>
        void CleanUp()
        {
            // remove the message subscriptions made in the constructor
            MessagingCenter.Unsubscribe<TagSelectViewModel, string>(
                this, "DisplayError");

            MessagingCenter.Unsubscribe<TagAddViewModel>(
                this, "ReloadTagsListFromSelect");

            MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(
                this, "RemoveTappedFromSelected");

            MessagingCenter.Unsubscribe<TagSelectViewModel, TagDisplay>(
                this, "AddTappedToSelected");

            MessagingCenter.Unsubscribe<TagSelectViewModel>(
                this, "CleanUpOnClose");

            GC.Collect();
        }

        async void CloseTagSelectButton_Clicked(object sender, EventArgs e)
        {
            // Subscriptions are removed before the pop, so no message reaches this page once it
            // leaves the modal stack.
            CleanUp();
            await Navigation.PopModalAsync();
        }

        void AddTagButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new TagAddPage(null, true));
        }

        async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            // Raising the frame draws it above the other children of mainGrid while it slides over
            // the list.
            mainGrid.RaiseChild(searchFrame);

            if (searchFrame.TranslationX == 0)
            {
                // A frame resting at X 0 is first moved one unit past the right edge so it visibly
                // slides in; on a 400-wide page it starts at 401.
                searchFrame.TranslationX = Width + 1;
            }

            (BindingContext as TagSelectViewModel).IsSearch = true;

            // Both 300 ms linear animations run together: the navigation grid moves up 100 units
            // while the search frame moves to X 0.
            await Task.WhenAll(
                navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear)
            );

            searchEntry.Focus();
            // While searching, the empty view shows the search-specific message instead of the
            // no-tags message.
            tagsCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.Tag);
        }

        async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();

            // Reverses the start-search animation, sending the frame back to Width + 1 and the
            // grid back to 0.
            await Task.WhenAll(
                searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear)
            );

            (BindingContext as TagSelectViewModel).IsSearch = false;
            (BindingContext as TagSelectViewModel).SearchText = null; // clear search text as well
            tagsCollectionView.EmptyView = AppResources.NoTagsInDb;
            // Lowering the frame after it is off screen lets mainGrid draw its other children
            // above it again.
            mainGrid.LowerChild(searchFrame);
        }

        void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as TagSelectViewModel).SearchText = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // leave search mode if touching back button while searching
            if ((BindingContext as TagSelectViewModel).IsSearch)
            {
                // the back button leaves search as the end-search button does
                EndSearchButton_Clicked(this, EventArgs.Empty);
                // Returning true consumes the back press, so the page stays open and only search
                // mode ends.
                return true;
            }
            else
            {
                // clean up when hardware back button is pushed
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }

        void SelectButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();
            // Subscribers to "TagsSelected" receive the view model's SelectedTagsList; this page
            // does not pop itself here.
            MessagingCenter.Send<TagSelectPage, List<TagDisplay>>(this, "TagsSelected", (BindingContext as TagSelectViewModel).SelectedTagsList);
        }

        // to update status bar for iOS only
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                // On iOS only, after a 100 ms delay, the status bar is recolored through the
                // ISystemColorChanger dependency service, using the PrimaryColor application
                // resource.
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
