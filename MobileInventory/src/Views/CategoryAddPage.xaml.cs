/*
 * Shows a page for adding or editing a category, backed by a CategoryAddViewModel built from the
 * optional id and the select flag. The view model reports back through MessagingCenter: error text
 * becomes an alert, and a close message drops both subscriptions. The back button, the close
 * button and the close message all unsubscribe. On appearing, the name entry takes focus after a
 * delay.
 */
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryAddPage : ContentPage
    {
        /// <summary>
        /// Decides whether closing pops the modal stack or the navigation stack.
        /// </summary>
        private bool isFromSelect;

        public CategoryAddPage(int? categoryId = null, bool isFromSelect = false)
        {
            this.isFromSelect = isFromSelect;
            // Set before InitializeComponent, so XAML bindings see the view model from the start.
            BindingContext = new CategoryAddViewModel(categoryId, isFromSelect);
            InitializeComponent();

            MessagingCenter.Subscribe<CategoryAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(MobileInventory.Resources.AppResources.Error, errorMessage, MobileInventory.Resources.AppResources.OK);
            });

            MessagingCenter.Subscribe<CategoryAddViewModel>(this, "CleanUpOnClose", (obj) =>
            {
                CleanUp();
            });
        }

        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<CategoryAddViewModel, string>(this, "DisplayError");
            MessagingCenter.Unsubscribe<CategoryAddViewModel>(this, "CleanUpOnClose");
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }

        private void CloseAddCategoryButton_Clicked(object sender, EventArgs e)
        {
            if (isFromSelect)
            {
                // The pop is not awaited, so CleanUp runs while navigation is still in progress.
                Navigation.PopModalAsync();
            }
            else
            {
                Navigation.PopAsync();
            }
            CleanUp();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            if(Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<Services.ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }

            // Focus waits 500 ms off the main thread, then returns to it to touch the entry.
            await Task.Run(async () =>
            {
                await Task.Delay(500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameEntry.Focus();
                    // Text is null when empty, so the cursor is only moved to the end of existing
                    // text.
                    if (nameEntry.Text != null)
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                });
            });
        }
    }
}
