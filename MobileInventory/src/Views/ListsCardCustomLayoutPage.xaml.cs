/*
 * Hosts the list card layout editor, supplies its view model and decides how the page closes. The
 * view model asks the page to close through two MessagingCenter messages: one after a save and one
 * for a plain close. A plain close or the back button first checks for unsaved changes and asks
 * the user before discarding them. Every path that leaves the page unsubscribes both messages
 * before popping it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListsCardCustomLayoutPage : ContentPage
    {
        public ListsCardCustomLayoutPage()
        {
            // The view model is set before InitializeComponent so the XAML bindings resolve
            // against it when they are created.
            BindingContext = new ListsCardCustomLayoutViewModel();
            InitializeComponent();

            // Saving closes the page at once, with no discard check.
            MessagingCenter.Subscribe<ListsCardCustomLayoutViewModel>(this, "CloseListsCardCustomLayoutPageOnSave", async (obj) =>
            {
                CleanUp();
                // Popping happens only when the navigation stack holds pages.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            });

            // A plain close with unsaved changes goes to the confirmation dialog instead of
            // closing.
            MessagingCenter.Subscribe<ListsCardCustomLayoutViewModel>(this, "CloseListsCardCustomLayoutPage", async (obj) =>
            {
                if ((BindingContext as ListsCardCustomLayoutViewModel).HasChanges)
                {
                    ChangesDiscardCheck();
                }
                else
                {
                    CleanUp();
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                }
            });
        }

        /// <summary>
        /// The page stops receiving either message once it leaves.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListsCardCustomLayoutViewModel>(this, "CloseListsCardCustomLayoutPageOnSave");
            MessagingCenter.Unsubscribe<ListsCardCustomLayoutViewModel>(this, "CloseListsCardCustomLayoutPage");
        }

        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as ListsCardCustomLayoutViewModel).HasChanges)
            {
                ChangesDiscardCheck();

                // Returning true cancels the default back navigation, so the dialog alone decides
                // whether the page closes.
                return true;
            }
            else
            {
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }

        private async void ChangesDiscardCheck()
        {
            // Answering No leaves the page open with its changes intact.
            if (await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No))
            {
                (BindingContext as ListsCardCustomLayoutViewModel).HasChanges = false;

                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
