/*
 * Runs a settings page whose view model tells it when to close by sending one of two
 * MessagingCenter messages. A save message closes the page at once. A close request, like the
 * hardware back button, first checks the view model's HasChanges flag and, if it is set, asks the
 * user before discarding. Each exit path calls CleanUp before popping, so later messages no longer
 * reach this page.
 */
using System;

using MobileInventory.ViewModels;
using MobileInventory.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsExamineFieldConfigurationPage : ContentPage
    {
        public ItemsExamineFieldConfigurationPage()
        {
            // Set before InitializeComponent so the XAML bindings attach to this view model as the
            // markup loads.
            BindingContext = new ItemsExamineFieldConfigurationViewModel();

            InitializeComponent();

            //if the save button push the changes -> Close immediatly
            MessagingCenter.Subscribe<ItemsExamineFieldConfigurationViewModel>(this, "CloseItemsExamineFieldConfigurationPageOnSave", async obj =>
            {
                CleanUp();

                // Popping only when the stack is non-empty avoids calling PopAsync with nothing to
                // pop.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            });

            MessagingCenter.Subscribe<ItemsExamineFieldConfigurationViewModel>(this, "CloseItemsExamineFieldConfigurationPage", async obj =>
            {
                if ((this.BindingContext as ItemsExamineFieldConfigurationViewModel).HasChanges)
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

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ItemsExamineFieldConfigurationViewModel>(this, "CloseItemsExamineFieldConfigurationPageOnSave");
            MessagingCenter.Unsubscribe<ItemsExamineFieldConfigurationViewModel>(this, "CloseItemsExamineFieldConfigurationPage");
        }

        protected override bool OnBackButtonPressed()
        {
            if ((this.BindingContext as ItemsExamineFieldConfigurationViewModel).HasChanges)
            {
                ChangesDiscardCheck();

                // Returning true cancels the default back navigation; the dialog then decides
                // whether the page closes.
                return true;
            }

            CleanUp();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Async void: callers return immediately while the dialog is still open.
        /// </summary>
        private async void ChangesDiscardCheck()
        {
            bool answer = await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No);

            // On "No" nothing changes, so the page and both subscriptions stay active.
            if (answer)
            {
                (this.BindingContext as ItemsExamineFieldConfigurationViewModel).HasChanges = false;
                CleanUp();

                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
