/*
 * Hosts a card-layout editor bound to a view model created in the constructor, and closes itself
 * when that view model sends either of two messages or when the back button is pressed. Pending
 * changes, reported by HasChanges, trigger a confirmation dialog before leaving. CleanUp removes
 * both message subscriptions before each close, so the page stops reacting to later messages.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Helpers;

using MobileInventory.Services;
using MobileInventory.Views;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsCardCustomLayoutPage : ContentPage
    {
        public ItemsCardCustomLayoutPage()
        {
            BindingContext = new ItemsCardCustomLayoutViewModel();
            InitializeComponent();

            // The save message pops straight away, skipping the HasChanges check that the plain
            // close message makes.
            MessagingCenter.Subscribe<ItemsCardCustomLayoutViewModel>(this, "CloseItemsCardCustomLayoutPageOnSave",
                async (obj) =>
                {
                    CleanUp();
                    // Pops only when the stack holds a page.
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                });

            MessagingCenter.Subscribe<ItemsCardCustomLayoutViewModel>(this, "CloseItemsCardCustomLayoutPage",
                async (obj) =>
                {
                    // With pending changes the page stays open until the user answers the dialog.
                    if ((BindingContext as ItemsCardCustomLayoutViewModel).HasChanges)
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
            MessagingCenter.Unsubscribe<ItemsCardCustomLayoutViewModel>(this, "CloseItemsCardCustomLayoutPageOnSave");
            MessagingCenter.Unsubscribe<ItemsCardCustomLayoutViewModel>(this, "CloseItemsCardCustomLayoutPage");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays while the dialog runs;
            // otherwise it unsubscribes and lets default back navigation proceed.
            if ((BindingContext as ItemsCardCustomLayoutViewModel).HasChanges)
            {
                ChangesDiscardCheck();
                return true;
            }
            else
            {
                CleanUp();
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Runs as async void, so callers continue before the user answers; on No nothing changes
        /// and the page stays subscribed.
        /// </summary>
        private async void ChangesDiscardCheck()
        {
            bool discardResult = await DisplayAlert(AppResources.DiscardChanges, AppResources.DiscardChangesText, AppResources.Yes, AppResources.No);
            if (discardResult)
            {
                (BindingContext as ItemsCardCustomLayoutViewModel).HasChanges = false;
                CleanUp();
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }

    }
}
