/*
 * Settings page code-behind bound to the SettingsViewModel it is given. Finishing a tap animation
 * either flips the keep-screen-on switch or opens a prompt to edit the device id, which is written
 * back only if confirmed.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSystemOptionsPage : ContentPage
    {
        public SettingsSystemOptionsPage(SettingsViewModel viewModel)
        {
            // Set before InitializeComponent so XAML bindings find the view model as soon as they
            // are created.
            BindingContext = viewModel;

            InitializeComponent();
        }

        private void keepScreenOnSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            keepScreenOnSwitch.IsToggled = !keepScreenOnSwitch.IsToggled;
        }

        private async void deviceIdSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            string title = AppResources.DeviceId;
            string message = AppResources.DeviceIdExplanation;
            string accept = AppResources.Save.ToUpper();
            string cancel = AppResources.Cancel.ToUpper();
            var initialValue = (this.BindingContext as SettingsViewModel).DeviceId;
            // maxLength -1 means no length limit; the prompt is prefilled with the current id.
            string _deviceId = await DisplayPromptAsync(title, message, accept, cancel, null, -1, Keyboard.Text, initialValue);

            // Cancel returns null and leaves the id unchanged; an empty entry is still saved.
            if (_deviceId != null)
            {
                (this.BindingContext as SettingsViewModel).DeviceId = _deviceId;
            }
        }
    }
}
