/*
 * Settings page for barcode scan options, bound to a SettingsViewModel passed in by the caller.
 * Each row's handler runs once its tap animation completes and either flips a switch, prompts for
 * a numeric trim count, or opens the Zebra DataWedge page with the same view model.
 */
using MobileInventory.Resources;
using MobileInventory.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsScanOptionsPage : ContentPage
    {
        public SettingsScanOptionsPage(SettingsViewModel viewModel)
        {
            // Set before InitializeComponent so bindings created while loading the XAML already
            // see the view model.
            BindingContext = viewModel;
            InitializeComponent();
        }

        private async void barcodeEndTrimBySfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            var pageTitle = AppResources.CutSpecifiedFromBarcodeEnd;
            var pageMessage = AppResources.CutSpecifiedFromBarcodeEndExplanation;
            var pageOk = AppResources.Save.ToUpper();
            var pageCancel = AppResources.Cancel.ToUpper();
            // A value of -1 leaves the prompt's input length unlimited.
            var maxLength = -1;
            var keyboardType = Keyboard.Numeric;
            var initialValue = (this.BindingContext as SettingsViewModel).BarcodeEndTrimBy.ToString();
            var result = await DisplayPromptAsync(pageTitle, pageMessage, pageOk, pageCancel, maxLength: maxLength, keyboard: keyboardType, initialValue: initialValue);
            // Cancel returns null and non-numeric text fails parsing, so both leave the setting
            // unchanged; entering "3" stores 3.
            if (int.TryParse(result, out int value))
            {
                (this.BindingContext as SettingsViewModel).BarcodeEndTrimBy = value;
            }
        }

        private void handleGtin14BarcodesSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Lets a tap anywhere on the row act like tapping the switch.
            handleGtin14BarcodesSwitch.IsToggled = !handleGtin14BarcodesSwitch.IsToggled;
        }

        private void trimLeadingZerosSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            trimLeadingZeros.IsToggled = !trimLeadingZeros.IsToggled;
        }

        private async void zebraDataWedgeIntegrationSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Passes the same view model instance to the sub-page.
            await Navigation.PushAsync(new SettingsZebraDataWedgeIntegrationPage(this.BindingContext as SettingsViewModel));
        }
    }
}
