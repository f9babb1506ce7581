/*
 * Settings page for the predefined-quantity options, bound to the SettingsViewModel handed in by
 * the caller. Each handler runs after a tap animation on its row's effects view finishes: one
 * opens a numeric prompt for the quantity, and two flip their row's switch. A property-change
 * handler restyles the GTIN-only row whenever that switch's IsEnabled changes.
 */
using MobileInventory.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPredefinedQuantityOptionsPage : ContentPage
    {
        public SettingsPredefinedQuantityOptionsPage(SettingsViewModel viewModel)
        {
            // Assigned before InitializeComponent so the XAML bindings created there resolve
            // against the view model straight away.
            BindingContext = viewModel;
            InitializeComponent();
        }

        private async void predefinedQuantitySfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            string title = MobileInventory.Resources.AppResources.GeneralPredefinedQuantity;
            string message = MobileInventory.Resources.AppResources.PredefinedQuantityExplanation;
            string accept = MobileInventory.Resources.AppResources.Save.ToUpper();
            string cancel = MobileInventory.Resources.AppResources.Cancel.ToUpper();
            // In DisplayPromptAsync, -1 means no limit on input length.
            int maxLength = -1;
            // The current quantity is shown as the placeholder, so an empty field hints at the
            // existing value.
            string placeholder = (BindingContext as SettingsViewModel).PredefinedQuantity.ToString();

            string result = await DisplayPromptAsync(title, message, accept, cancel, null, maxLength, Keyboard.Numeric, placeholder);
            // Cancel returns null, and TryParse rejects null, empty or non-integer text such as
            // "3.5", so the stored quantity stays unchanged.
            if (Int32.TryParse(result, out int quantity))
            {
                (BindingContext as SettingsViewModel).PredefinedQuantity = quantity;
            }
        }

        private void useItemPredefinedQuantitySfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            useItemPredefinedQuantity.IsToggled = !useItemPredefinedQuantity.IsToggled;
        }

        private void useItemPredefinedQuantityOnlyGtinSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // A disabled switch ignores taps on its row, so the toggle only happens while it is
            // enabled.
            if (useItemPredefinedQuantityOnlyGtin.IsEnabled)
            {
                useItemPredefinedQuantityOnlyGtin.IsToggled = !useItemPredefinedQuantityOnlyGtin.IsToggled;
            }
        }

        private void useItemPredefinedQuantityOnlyGtin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabled changes matter here; every other property notification is ignored.
            if(e.PropertyName == "IsEnabled")
            {
                if (useItemPredefinedQuantityOnlyGtin.IsEnabled)
                {
                    gtinEffectsView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.None;
                    // On iOS the text is set to black explicitly; other platforms use their
                    // default text color.
                    gtinTitleLabel.TextColor = Device.RuntimePlatform == "iOS" ? Color.Black : Color.Default;
                    gtinDescriptionLabel.TextColor = Device.RuntimePlatform == "iOS" ? Color.Black : Color.Default;
                }
                else
                {
                    gtinEffectsView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.Ripple;
                    gtinTitleLabel.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                    gtinDescriptionLabel.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                }
            }
        }
    }
}
