/*
 * Shows a settings page that its view model closes by sending a message; the page removes its
 * subscription and then pops itself, and the back button also removes the subscription.
 */
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsFocusedFieldOnNewListItemPage : ContentPage
    {
        public SettingsFocusedFieldOnNewListItemPage()
        {
            // The view model is set before the XAML is built, so bindings resolve against it from
            // the start.
            BindingContext = new SettingsFocusedFieldOnNewListItemViewModel();
            InitializeComponent();

            MessagingCenter.Subscribe<SettingsFocusedFieldOnNewListItemViewModel>(this, "CloseFocusedFieldOnNewListItemPage", async (obj) =>
            {
                // Unsubscribing first stops any later message from reaching this page.
                CleanUp();

                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<SettingsFocusedFieldOnNewListItemViewModel>(this, "CloseFocusedFieldOnNewListItemPage");
        }

        protected override bool OnBackButtonPressed()
        {
            // Leaving with the back button skips the message handler, so the subscription is
            // removed here as well.
            CleanUp();

            return base.OnBackButtonPressed();
        }
    }
}
