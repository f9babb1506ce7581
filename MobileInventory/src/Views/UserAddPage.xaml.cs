/*
 * Shows a page for adding a user, bound to a UserAddViewModel built from an optional user id and a
 * flag. It listens on MessagingCenter for error text to show in an alert and for a close signal,
 * and drops both subscriptions when the back button, the close button or that signal ends the
 * page. The flag decides whether closing pops a modal page or a pushed page. On appearing, the
 * page focuses the name field after a delay.
 */
using System;
using System.Threading.Tasks;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAddPage : ContentPage
    {
        private bool isFromSelect;

        public UserAddPage(int? userId = null, bool isFromSelect = false)
        {
            this.isFromSelect = isFromSelect;
            // Setting the view model before InitializeComponent lets bindings made in XAML find it
            // as soon as they are created.
            BindingContext = new UserAddViewModel(userId, isFromSelect);
            InitializeComponent();

            MessagingCenter.Subscribe<UserAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage,
                    MobileInventory.Resources.AppResources.OK);
            });

            MessagingCenter.Subscribe<UserAddViewModel>(this, "ClearUpOnClose", (obj) =>
            {
                CleanUp();
            });
        }

        private void CleanUp()
        {
            // Removing both subscriptions made in the constructor stops further messages from
            // reaching this page after it closes.
            MessagingCenter.Unsubscribe<UserAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<UserAddViewModel>(this, "ClearUpOnClose");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        private void CloseAddUserButton_Clicked(object sender, EventArgs e)
        {
            // The pop must match how the page was shown: modal when isFromSelect is true,
            // otherwise the navigation stack.
            if (isFromSelect)
            {
                Navigation.PopModalAsync();
            }
            else
            {
                Navigation.PopAsync();
            }
            this.CleanUp();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                Xamarin.Forms.DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            }
            await Task.Run(async () =>
            {
                await Task.Delay(500);
                // Focus and cursor changes touch UI controls, so they go back to the main thread
                // after the 500 ms wait on a background task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameEntry.Focus();
                    // An empty entry can have null text. Text "Ann" puts the cursor at 3, after
                    // the last character.
                    if (nameEntry.Text != null)
                    {
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                    }
                });                
            });
        }
    }
}
