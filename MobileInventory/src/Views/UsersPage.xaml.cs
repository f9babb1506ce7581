/*
 * Code-behind for a page listing users that talks to UsersViewModel, the popups, UserAddViewModel
 * and AppShell almost entirely through MessagingCenter. The constructor sets the view model and
 * subscribes to fourteen messages. Their handlers open UserAddPage, copy the view model's
 * selection into the collection view's SelectedItems, and swap the nav bar and status bar colour
 * in and out of selection mode. The selectedUser field links a row's context-menu button to the
 * popup's later edit or delete message. CleanUp removes all fourteen subscriptions and runs on
 * back press, on the shell's exit and force-close messages, and on CleanUpAndExit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileInventory.Helpers;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        /// <summary>
        /// Set by contextMenuButton_Clicked and read by the popup's edit and delete handlers, so it
        /// keeps holding the last user whose menu was opened.
        /// </summary>
        private UserDisplay selectedUser;

        public UsersPage()
        {
            // Assigned before InitializeComponent, so bindings created while the XAML loads
            // resolve against this view model.
            BindingContext = new UsersViewModel();

            InitializeComponent();

            // Each subscription is keyed by sender type, message name and this page as subscriber,
            // and CleanUp needs that same triple to remove it.
            MessagingCenter.Subscribe<UsersViewModel, string>(this, "DisplayError",
                async (obj, errorMessage) =>
                {
                    await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
                });

            MessagingCenter.Subscribe<UsersViewModel>(this, "GoToUserAddPage",
                async (obj) =>
                {
                    // IsNavigating is reset after the push and also when Navigation is null, so
                    // the view model is not left blocking further navigation.
                    if (Navigation != null)
                    {
                        await Navigation.PushAsync(new UserAddPage());
                    }

                    (BindingContext as UsersViewModel).IsNavigating = false;
                });

            MessagingCenter.Subscribe<UsersViewModel, int>(this, "GoToUserEdit",
                async (obj, userId) =>
                {
                    if (Navigation != null)
                    {
                        await Navigation.PushAsync(new UserAddPage(userId));
                    }

                    (BindingContext as UsersViewModel).IsNavigating = false;
                });

            MessagingCenter.Subscribe<UsersViewModel>(this, "UsersDeselectAllItems",
                (obj) =>
                {
                    // Empties the page's selection and restores the nav bar and default status bar
                    // colour, which ends selection mode.
                    usersCollectionView.SelectedItems.Clear();
                    Shell.SetNavBarIsVisible(this, true);
                    DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(
                        (Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                });

            MessagingCenter.Subscribe<UsersViewModel, UserDisplay>(this, "UserSelectItem",
                (obj, item) =>
                {
                    // Only the first selection switches into selection mode: with 0 selected the
                    // nav bar is hidden and the status bar dimmed, then the add makes it 1; a
                    // second select sees 1 and only adds.
                    if (usersCollectionView.SelectedItems.Count == 0)
                    {
                        Shell.SetNavBarIsVisible(this, false);
                        DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(Color.DimGray);
                    }

                    usersCollectionView.SelectedItems.Add(item);
                });

            MessagingCenter.Subscribe<UsersViewModel, UserDisplay>(this, "UserDeselectItem",
                (obj, item) =>
                {
                    // Removing the last selected item sets the view model back to IsSelection
                    // false and NotSelection true and restores the nav bar and status bar colour.
                    usersCollectionView.SelectedItems.Remove(item);

                    if (usersCollectionView.SelectedItems.Count == 0)
                    {
                        (BindingContext as UsersViewModel).IsSelection = false;
                        (BindingContext as UsersViewModel).NotSelection = true;

                        Shell.SetNavBarIsVisible(this, true);
                        DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(
                            (Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
                    }
                });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuEditUserTapped",
                (obj) =>
                {
                    // selectedUser is null if no context menu has been opened or the id lookup
                    // found no user.
                    if (selectedUser != null)
                    {
                        Navigation.PushAsync(new UserAddPage(selectedUser.UserId));
                    }
                });

            MessagingCenter.Subscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteUserTapped",
                (obj) =>
                {
                    // UserId is nullable, and .Value needs it to hold a value.
                    if (selectedUser != null)
                    {
                        (BindingContext as UsersViewModel).DeleteUser(selectedUser.UserId.Value);
                    }
                });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "UsersSelectAllItems",
                (obj) =>
                {
                    // Toggles only items not yet selected, so every item in ItemsSource ends up
                    // selected and already selected ones are not flipped off.
                    foreach (UserDisplay item in usersCollectionView.ItemsSource)
                    {
                        if (!item.IsSelected)
                        {
                            (BindingContext as UsersViewModel).ToggleSelection(item);
                        }
                    }
                });

            MessagingCenter.Subscribe<SelectionOptionsPopupPage>(this, "UsersDeselectAllItemsSelection",
                (obj) =>
                {
                    // Mirror of select-all: toggles only selected items, leaving all items
                    // unselected.
                    foreach (UserDisplay item in usersCollectionView.ItemsSource)
                    {
                        if (item.IsSelected)
                        {
                            (BindingContext as UsersViewModel).ToggleSelection(item);
                        }
                    }
                });

            // Raised from the add/edit page's view model: the list is reloaded before that page is
            // popped, so the user returns to current data.
            MessagingCenter.Subscribe<UserAddViewModel>(this, "ReloadUsersList",
                (obj) =>
                {
                    (BindingContext as UsersViewModel).LoadUsers();
                    Navigation.PopAsync();
                });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnExit",
                (obj) =>
                {
                    CleanUp();
                });

            MessagingCenter.Subscribe<UsersViewModel>(this, "CleanUpAndExit",
                async (obj) =>
                {
                    CleanUp();
                    // Subscriptions are removed before popping, so the page handles no more
                    // messages once it leaves.
                    await Navigation.PopAsync();
                });

            MessagingCenter.Subscribe<AppShell>(this, "CleanUpOnForceClose",
                (obj) =>
                {
                    CleanUp();
                });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<UsersViewModel, string>(this, "DisplayError");

            MessagingCenter.Unsubscribe<UsersViewModel>(this, "GoToUserAddPage");

            MessagingCenter.Unsubscribe<UsersViewModel, int>(this, "GoToUserEdit");

            MessagingCenter.Unsubscribe<UsersViewModel>(this, "UsersDeselectAllItems");

            MessagingCenter.Unsubscribe<UsersViewModel, UserDisplay>(this, "UserSelectItem");

            MessagingCenter.Unsubscribe<UsersViewModel, UserDisplay>(this, "UserDeselectItem");

            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuEditUserTapped");
            MessagingCenter.Unsubscribe<ContextMenuPopupPage>(this, "ContextMenuDeleteUserTapped");

            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "UsersSelectAllItems");
            MessagingCenter.Unsubscribe<SelectionOptionsPopupPage>(this, "UsersDeselectAllItemsSelection");

            MessagingCenter.Unsubscribe<UserAddViewModel>(this, "ReloadUsersList");

            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnExit");

            MessagingCenter.Unsubscribe<UsersViewModel>(this, "CleanUpAndExit");

            MessagingCenter.Unsubscribe<AppShell>(this, "CleanUpOnForceClose");

            GC.Collect();
        }

        protected override bool OnBackButtonPressed()
        {
            // Unsubscribes before the default back handling so a page that is leaving keeps no
            // handlers.
            CleanUp();
            return base.OnBackButtonPressed();
        }

        private async void contextMenuButton_Clicked(object sender, EventArgs e)
        {
            // The user id is read from the first child Label of the Grid two parents above the
            // button; if the text "12" is there, selectedUserId is 12, and text that fails to
            // parse leaves it 0.
            int.TryParse(
                (((sender as Button).Parent.Parent as Grid).Children[0] as Label).Text,
                out int selectedUserId);

            // If no user in Users has that id, selectedUser becomes null and no popup opens.
            selectedUser = (BindingContext as UsersViewModel).Users.Where(l => l.UserId == selectedUserId).FirstOrDefault();

            if (selectedUser != null)
            {
                await Navigation.PushPopupAsync(new ContextMenuPopupPage(selectedUser, SenderItemType.User), true);
            }
        }

        private async void DeleteSelectedButton_Clicked(object sender,
            EventArgs e)
        {
            // Deletion happens only when the user answers Yes; No leaves the selection and page
            // state unchanged.
            if (await DisplayAlert(
                AppResources.Delete,
                $"{string.Format(AppResources.DeleteSelected, AppResources.Users.ToLower())}",
                AppResources.Yes,
                AppResources.No))
            {
                (BindingContext as UsersViewModel).DeleteSelectedUsers();

                // Clears the SelectedItems of Users CollectionView everytime an item is deleted
                usersCollectionView.SelectedItems.Clear();

                // After deleting, the nav bar and default status bar colour come back, as when
                // selection mode is left by deselecting.
                Shell.SetNavBarIsVisible(this, true);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor(
                    (Color)(OnPlatform<Color>)Application.Current.Resources["DefaultStatusBarColor"]);
            }
        }

        private async void MoreOptionsMenu_Clicked(object sender, EventArgs e)
        {
            // True only when the selected count equals the number of users, for example 5 selected
            // of 5; that flag is passed to SelectionOptionsPopupPage.
            bool isSelectedAll = usersCollectionView.SelectedItems
                .Count == (BindingContext as UsersViewModel).Users.Count;
            if (isSelectedAll == true)
            {
                isSelectedAll = true;

                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(isSelectedAll,
                        SenderItemType.User), true);
            }
            else
            {
                isSelectedAll = false;

                await Navigation.PushPopupAsync(new SelectionOptionsPopupPage(isSelectedAll, 
                        SenderItemType.User), true);
            }

        }
    }
}
