/*
 * Lets the user add or edit a list type. The constructor builds a view model from the optional id
 * and select flag, then subscribes to three view-model messages: one shows error alerts, one
 * closes the page and one only cleans up. The close button, the back button and the pop message
 * each call CleanUp to remove those subscriptions. On appearing, the page recolors the iOS status
 * bar and focuses the name entry after a delay.
 */
using MobileInventory.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTypeAddPage : ContentPage
    {
        /// <summary>
        /// Decides how the close button leaves the page: a modal pop when true, a navigation-stack
        /// pop otherwise.
        /// </summary>
        private bool isFromSelect;

        public ListTypeAddPage(int? listTypeId = null, bool isFromSelect = false)
        {
            this.isFromSelect = isFromSelect;
            BindingContext = new ListTypeAddViewModel(listTypeId, isFromSelect);

            InitializeComponent();

            // The subscriptions are keyed by this page, so CleanUp must unsubscribe the same
            // message names with the same type arguments to remove them.
            MessagingCenter.Subscribe<ListTypeAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
            });

            MessagingCenter.Subscribe<ListTypeAddViewModel>(this, "PopAddListTypePage", (obj) =>
            {
                CleanUp();
                // Always pops modally, whatever the value of isFromSelect, unlike the close
                // button.
                Navigation.PopModalAsync();
            });

            MessagingCenter.Subscribe<ListTypeAddViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<ListTypeAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<ListTypeAddViewModel>(this, "PopAddListTypePage");
            MessagingCenter.Unsubscribe<ListTypeAddViewModel>(this, "CleanUpOnClose");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        private void CloseAddListTypeButton_Clicked(object sender, EventArgs e)
        {
            if (isFromSelect)
            {
                Navigation.PopModalAsync();
            }
            else
            {
                Navigation.PopAsync();
            }
            // The pop is started but not awaited, so the subscriptions are removed while it may
            // still be running.
            CleanUp();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // On iOS only, the page waits 100 ms and then sets the status bar to the PrimaryColor
            // resource. The cast throws if that resource is not a Color.
            if(Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<Services.ISystemColorChanger>().ChangeStatusBarColor((Color)(Application.Current.Resources["PrimaryColor"]));
            }

            await Task.Run(async () =>
            {
                // This delay is here on purpose to force enough animation to finish
                await Task.Delay(500);
                // Focus and cursor changes are sent to the main thread because this code runs on a
                // pool thread inside Task.Run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameEntry.Focus();
                    if (nameEntry.Text != null)
                    {
                        // Puts the cursor after any existing text; for example, "Tools" puts it at
                        // 5, and null text leaves it unchanged.
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                    }
                });
            });
        }
    }
}
