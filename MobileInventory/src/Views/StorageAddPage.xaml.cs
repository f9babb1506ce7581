/*
 * Shows a form bound to a view model built from an optional storage id, and listens on
 * MessagingCenter for that view model's messages. Error messages arrive as string payloads and
 * appear as alerts. Subscriptions are removed when the view model requests cleanup, the back
 * button is pressed or the close button is clicked. When the page appears, the name entry gets
 * focus after a short delay.
 */
using System;
using System.Threading.Tasks;
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StorageAddPage : ContentPage
    {
        public StorageAddPage(int? storageId)
        {
            BindingContext = new StorageAddViewModel(storageId);
            InitializeComponent();

            // Messages match by sender type and key; the error text is the payload.
            MessagingCenter.Subscribe<StorageAddViewModel, string>(
                this, "DisplayError", async (obj, errorMessage) =>
                {
                    await DisplayAlert(
                        AppResources.Error, errorMessage, AppResources.OK);
                });

            MessagingCenter.Subscribe<StorageAddViewModel>(
                this, "CleanUpOnClose", (obj) =>
                {
                    CleanUp();
                });
        }

        /// <summary>
        /// Each close path calls this so the page stops receiving view-model messages after
        /// leaving.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<StorageAddViewModel, string>(
                this, "DisplayError");
            MessagingCenter.Unsubscribe<StorageAddViewModel>(
                this, "CleanUpOnClose");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            // Returning the base result keeps default back navigation.
            return base.OnBackButtonPressed();
        }

        void CloseAddStorageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            CleanUp();
            Navigation.PopAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The delay runs off the UI thread; focusing must then go back to the main thread.
            await Task.Run(async () =>
            {
                await Task.Delay(500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameEntry.Focus();
                    // An entry holding "Shelf" gets cursor position 5, the end of its text.
                    if (nameEntry.Text != null)
                    {
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                    }
                });
            });
        }
    }
}
