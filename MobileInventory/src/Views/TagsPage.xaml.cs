/*
 * Runs the tag list page, letting the user browse, multi-select, edit and delete tags through a
 * TagsViewModel set as binding context. Nearly all coordination goes through MessagingCenter: the
 * view model, popup pages, the tag add view model and the shell send named messages, and the
 * constructor's handlers react by navigating, changing the CollectionView selection or calling
 * back into the view model. While items are selected, the Shell nav bar is hidden and the status
 * bar dimmed, and clearing the selection restores both. CleanUp removes each of the fourteen
 * subscriptions the constructor makes, and runs on back press, on the two shell messages and on
 * CleanUpAndExit.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using MobileInventory.Resources;
using Rg.Plugins.Popup.Extensions;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagsPage : ContentPage
    {
        /// <summary>
        /// Tag picked through a row's context menu button; the edit and delete popup handlers act
        /// on it and do nothing while it is null.
        /// </summary>
        TagDisplay selectedTag;
        public TagsPage()
        {
            // Assigned before InitializeComponent, so bindings created from the XAML find the view
            // model from the start.
            this.BindingContext = new TagsViewModel();
            InitializeComponent();

            // Subscribed events
            MessagingCenter.Subscribe<TagsViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
            MessagingCenter.Subscribe<TagsViewModel>(this, "GoToTagAddPage", async (obj) =>
            {
                // IsNavigating is cleared only after the push completes, so it stays set for the
                // whole navigation.
                await Navigation.PushAsync(new TagAddPage());
                (this.BindingContext as TagsViewModel).IsNavigating = false;
            });
            MessagingCenter.Subscribe<TagsViewModel, int>(this, "GoToTagEdit", async (obj, tagId) =>
            {
                await Navigation.PushAsync(new TagAddPage(tagId));
                (this.BindingContext as TagsViewModel).IsNavigating = false;
            });
            // Clears the visual selection and restores the normal nav bar and status bar, the
            // reverse of what the first TagsSelectItem does.
            MessagingCenter.Subscribe<TagsViewModel>(this, "TagsDeselectAllItems", (obj) =>
            {
                tagsCollectionView.SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            });
            MessagingCenter.Subscribe<TagsViewModel, TagDisplay>(this, "TagsSelectItem", (obj, item) =>
            {
                // Only the first selected item switches the page into selection mode; later adds
                // just grow the selection. For example, selecting three tags changes the nav bar
                // and status bar once.
                if (tagsCollectionView.SelectedItems.Count == 0)
                {
                    Shell.SetNavBarIsVisible(this, false);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                }
                tagsCollectionView.SelectedItems.Add(item);
            });
            MessagingCenter.Subscribe<TagsViewModel, TagDisplay>(this, "TagsDeselectItem", (obj, item) =>
            {
                tagsCollectionView.SelectedItems.Remove(item);
                // Removing the last selected item flips the view model's selection flags back and
                // restores the chrome, so deselecting one by one ends in the same state as
                // TagsDeselectAllItems.
                if (tagsCollectionView.SelectedItems.Count == 0)
                {
                    (this.BindingContext as TagsViewModel).IsSelection = false;
                    (this.BindingContext as TagsViewModel).NotSelection = true;
                    Shell.SetNavBarIsVisible(this, true);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                }
            });
            // Pushes the same page as GoToTagEdit, but the push is not awaited and IsNavigating is
            // not touched.
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditTagTapped", (obj) =>
            {
                if (selectedTag != null)
                {
                    Navigation.PushAsync(new TagAddPage(selectedTag.TagId));
                }
            });
            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteTagTapped", (obj) =>
            {
                if (selectedTag != null)
                {
                    (this.BindingContext as TagsViewModel).DeleteTag((int)selectedTag.TagId);
                }
            });
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "TagsSelectAllItems", (obj) =>
            {
                //Select all items
                foreach (TagDisplay item in tagsCollectionView.ItemsSource)
                {
                    // Only unselected items are toggled, so items that are already selected are
                    // left alone. With 5 tags of which 2 are selected, ToggleSelection runs 3
                    // times.
                    if (!item.IsSelected)
                    {
                        (this.BindingContext as TagsViewModel).ToggleSelection(item);
                    }
                }
            });
            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "TagsDeselectAllItemsSelection", (obj) =>
            {
                //Deselect all items
                foreach (TagDisplay item in tagsCollectionView.ItemsSource)
                {
                    // The mirror of the select-all loop: only selected items are toggled.
                    if (item.IsSelected)
                    {
                        (this.BindingContext as TagsViewModel).ToggleSelection(item);
                    }
                }
            });
            // Reloads the list, then pops the top page, which is the add page pushed from here.
            MessagingCenter.Subscribe<TagAddViewModel>(this, "ReloadTagsList", (obj) =>
            {
                (this.BindingContext as TagsViewModel).LoadTags();
                Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit", (obj) =>
            {
                CleanUp();
            });
            // Unsubscribes before popping, so none of this page's handlers fire during or after
            // the pop.
            MessagingCenter.Subscribe<TagsViewModel>(this, "CleanUpAndExit", async (obj) =>
            {
                CleanUp();
                await Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose", (obj) =>
            {
                CleanUp();
            });
        }
        void CleanUp()
        {
            MessagingCenter.Unsubscribe<TagsViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<TagsViewModel>(this, "GoToTagAddPage");
            MessagingCenter.Unsubscribe<TagsViewModel, int>(this, "GoToTagEdit");
            MessagingCenter.Unsubscribe<TagsViewModel>(this, "TagsDeselectAllItems");
            MessagingCenter.Unsubscribe<TagsViewModel, TagDisplay>(this, "TagsSelectItem");
            MessagingCenter.Unsubscribe<TagsViewModel, TagDisplay>(this, "TagsDeselectItem");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditTagTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteTagTapped");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "TagsSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "TagsDeselectAllItemsSelection");
            MessagingCenter.Unsubscribe<TagAddViewModel>(this, "ReloadTagsList");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");
            MessagingCenter.Unsubscribe<TagsViewModel>(this, "CleanUpAndExit");
            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");
            GC.Collect();
        }

        /// <summary>
        /// Drops every subscription before the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // Get tagId from CollectionView
            int.TryParse((((sender as Button).Parent.Parent as Grid).Children[0] as Label).Text, out int selectedTagId);

            // Overwritten on every tap, so a failed lookup clears any earlier choice and no popup
            // is shown.
            selectedTag = (this.BindingContext as TagsViewModel).Tags.Where(l => l.TagId == selectedTagId).FirstOrDefault();
            if (selectedTag != null)
            {
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedTag, SenderItemType.Tag));
            }
        }

        async void DeleteSelectedButton_Clicked(object sender, EventArgs e)
        {
            // Deletes only after the user confirms; the prompt fills DeleteSelected with the
            // lower-cased Tags text.
            if (await DisplayAlert(AppResources.Delete, string.Format(AppResources.DeleteSelected, AppResources.Tags.ToLower()), AppResources.Yes, AppResources.No))
            {
                (this.BindingContext as TagsViewModel).DeleteSelectedTags();
                // Deleting ends selection mode, so the selection is cleared and the chrome is
                // restored as in TagsDeselectAllItems.
                tagsCollectionView.SelectedItems.Clear();
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }
        async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // Tells the popup whether every tag is selected: 4 of 4 selected passes true, and 3 of
            // 4 passes false.
            if (tagsCollectionView.SelectedItems.Count == (this.BindingContext as TagsViewModel).Tags.Count)
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(true, SenderItemType.Tag));
            }
            else
            {
                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(false, SenderItemType.Tag));
            }
        }
    }
}
