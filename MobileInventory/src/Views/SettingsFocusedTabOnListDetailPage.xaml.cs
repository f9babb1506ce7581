/*
 * A settings page that the view model closes by sending a "CloseFocusedTabOnListDetailPage"
 * message. The page unsubscribes and pops itself when it gets that message. Pressing back also
 * unsubscribes, so the subscription is removed on both exit paths.
 */
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsFocusedTabOnListDetailPage : ContentPage
    {
        public SettingsFocusedTabOnListDetailPage()
        {
            BindingContext = new SettingsFocusedTabOnListDetailViewModel();
            InitializeComponent();

            MessagingCenter.Subscribe<SettingsFocusedTabOnListDetailViewModel>(this, "CloseFocusedTabOnListDetailPage", async (obj) =>
            {
                CleanUp();
                // Pops only when the navigation stack has entries.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();

                }

            }); ;
        }

        private void CleanUp()
        {
            // The message name must match the one used in the subscription exactly, or the handler
            // stays registered.
            MessagingCenter.Unsubscribe<SettingsFocusedTabOnListDetailViewModel>(this, "CloseFocusedTabOnListDetailPage");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

    }
}
