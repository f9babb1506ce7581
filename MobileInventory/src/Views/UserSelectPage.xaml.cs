/*
 * A modal page for picking a user, bound to a UserSelectViewModel built from the current
 * selection. It listens through MessagingCenter for error text, a reload request from the add-user
 * view model and a close request. The Back and close-button exits and the close message call
 * CleanUp to drop those subscriptions. Search mode slides a search frame in over the navigation
 * grid and swaps the empty-list text; ending it reverses both.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSelectPage : ContentPage
    {
        public UserSelectPage(UserDisplay currentSelection)
        {
            // The view model is set before InitializeComponent, so bindings created there find
            // their source already in place.
            this.BindingContext = new UserSelectViewModel(currentSelection);
            InitializeComponent();
            MessagingCenter.Subscribe<UserSelectViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
            // After a user is added from this page, the list reloads and the modal add page pushed
            // by AddUserButton_Clicked is popped.
            MessagingCenter.Subscribe<UserAddViewModel>(this, "ReloadUsersListFromSelect", (obj) =>
            {
                ((BindingContext as UserSelectViewModel)).LoadUsers();
                Navigation.PopModalAsync();
            });
            MessagingCenter.Subscribe<UserSelectViewModel>(this, "ClearUpOnClose", (obj) =>
            {
                CleanUp();
            });
        }

        /// <summary>
        /// Removes all three subscriptions made in the constructor, so a closed page no longer
        /// reacts to these messages.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<UserSelectViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<UserAddViewModel>(this, "ReloadUsersListFromSelect");
            MessagingCenter.Unsubscribe<UserSelectViewModel>(this, "ClearUpOnClose");
            GC.Collect();
        }

        private void AddUserButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new UserAddPage(null, true));
        }

        private void ClearSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Focus();
            (BindingContext as UserSelectViewModel).SearchText = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // While searching, Back only leaves search mode and keeps the page open, as the
            // end-search button does.
            if ((this.BindingContext as UserSelectViewModel).IsSearch)
            {
                EndSearchButton_Clicked(this, EventArgs.Empty);
                return true;
            }
            else
            {
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }

        private async void StartSearchButton_Clicked(object sender, EventArgs e)
        {
            mainGrid.RaiseChild(searchFrame);
            // A TranslationX of 0 means the frame has not yet been moved off-screen, so it is
            // first placed just past the right edge (Width + 1) to slide in from there; after a
            // search ends it already sits there.
            if (searchFrame.TranslationX == 0)
            {
                searchFrame.TranslationX = Width + 1;
            }

            (BindingContext as UserSelectViewModel).IsSearch = true;

            // Both 300 ms animations run together: the navigation grid moves up 100 units while
            // the search frame slides to x = 0.
            await Task.WhenAll(navigationGrid.TranslateTo(0, -100, 300, Easing.Linear),
                searchFrame.TranslateTo(0, 0, 300, Easing.Linear));
            searchEntry.Focus();
            usersCollectionView.EmptyView = string.Format(AppResources.SearchEmpty, AppResources.User);
        }

        private async void EndSearchButton_Clicked(object sender, EventArgs e)
        {
            searchEntry.Unfocus();
            await Task.WhenAll(searchFrame.TranslateTo(Width + 1, 0, 300, Easing.Linear),
                navigationGrid.TranslateTo(0, 0, 300, Easing.Linear));
            (BindingContext as UserSelectViewModel).IsSearch = false;
            (BindingContext as UserSelectViewModel).SearchText = null;
            usersCollectionView.EmptyView = AppResources.NoUsersInDb;
            // Lowered only after the slide-out finishes, so the frame stays on top while it
            // animates away.
            mainGrid.LowerChild(searchFrame);
        }

        private async void CloseUserSelectButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();

            await Navigation.PopModalAsync();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // On iOS only, the status bar is recoloured to the PrimaryColor resource after a 100
            // ms delay.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(100);
                DependencyService.Get<Services.ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
        }
    }
}
