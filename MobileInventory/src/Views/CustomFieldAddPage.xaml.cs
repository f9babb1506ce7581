/*
 * Shows a Xamarin.Forms page for adding or editing a custom field, backed by a
 * CustomFieldAddViewModel built from the same constructor arguments. The view model controls the
 * page through MessagingCenter: "PopCustomFieldAddPage" closes it and "DisplayError" shows an
 * alert. The page closes modally when opened from item or list add, and otherwise from the
 * navigation stack. CleanUp removes both subscriptions before each pop and on a hardware back
 * press.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using MobileInventory.Resources;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFieldAddPage : ContentPage
    {
        private bool isFromItemAdd = false;
        private bool isFromListAdd = false;

        public CustomFieldAddPage(int? customFieldId = null, bool isFromItemAdd = false, bool isFromListAdd = false)
        {
            this.isFromItemAdd = isFromItemAdd;
            this.isFromListAdd = isFromListAdd;
            this.BindingContext = new CustomFieldAddViewModel(customFieldId, isFromItemAdd, isFromListAdd);
            InitializeComponent();
            // The handler reads the captured constructor parameters. It stays registered for this
            // page until CleanUp runs.
            MessagingCenter.Subscribe<CustomFieldAddViewModel>(this, "PopCustomFieldAddPage", async (obj) =>
            {
                // The count checks keep a pop from running on an empty stack. If neither branch
                // applies, nothing is popped and the subscriptions stay.
                if ((isFromItemAdd || isFromListAdd) && Navigation.ModalStack.Count > 0)
                {
                    CleanUp();
                    await Navigation.PopModalAsync();
                }
                else if (Navigation.NavigationStack.Count > 0)
                {
                    CleanUp();
                    await Navigation.PopAsync();
                }
            });
            MessagingCenter.Subscribe<CustomFieldAddViewModel, string>(this, "DisplayError", async (obj, errorMessage) =>
            {
                await DisplayAlert(AppResources.Error, errorMessage, AppResources.OK);
            });
        }
        /// <summary>
        /// The message names and generic arguments must match the Subscribe calls exactly, or the
        /// unsubscribe has no effect.
        /// </summary>
        private void CleanUp()
        {
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel>(this, "PopCustomFieldAddPage");
            MessagingCenter.Unsubscribe<CustomFieldAddViewModel, string>(this, "DisplayError");
        }
        protected override bool OnBackButtonPressed()
        {
            CleanUp();
            return base.OnBackButtonPressed();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // On iOS only, after 100 ms, the status bar takes the PrimaryColor resource. The cast
            // throws if that resource is not a Color.
            if (Device.RuntimePlatform == "iOS")
            {
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
            // After 500 ms off the UI thread, focusing is marshalled back to the main thread. An
            // existing name such as "Serial" puts the cursor at 6, its end.
            await Task.Run(async () =>
            {
                await Task.Delay(500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameEntry.Focus();
                    if (nameEntry.Text != null)
                    {
                        nameEntry.CursorPosition = nameEntry.Text.Length;
                    }
                });
            });
        }
        private async void CustomFieldTypeSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Both pickers share one popup. The flag is true for the type picker here and false
            // for the other picker.
            await Navigation.PushPopupAsync(new CustomFieldTypeSelectPopupPage(BindingContext as CustomFieldAddViewModel, true));
        }
        private async void CustomFieldForSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new CustomFieldTypeSelectPopupPage(BindingContext as CustomFieldAddViewModel, false));
        }
        private void isScannableToggleSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            isScannableSwitch.IsToggled = !isScannableSwitch.IsToggled;
        }
    }
}
