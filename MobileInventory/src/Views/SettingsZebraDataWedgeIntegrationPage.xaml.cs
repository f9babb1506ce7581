/*
 * Settings page for the scanner integration options, bound to the SettingsViewModel passed in.
 * Each option row sits in a Syncfusion effects view whose animation-completed handler flips that
 * row's switch, so tapping anywhere on the row toggles it. The suspend/resume row toggles only
 * while its switch is enabled, and a property-changed handler restyles that row whenever its
 * enabled state changes.
 */
using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsZebraDataWedgeIntegrationPage : ContentPage
    {
        public SettingsZebraDataWedgeIntegrationPage(SettingsViewModel viewModel)
        {
            // Set before InitializeComponent so the XAML bindings find the view model as soon as
            // they are created.
            BindingContext = viewModel;

            InitializeComponent();

        }

        private void useDataWedgeSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            useDataWedge.IsToggled = !useDataWedge.IsToggled;
        }

        private void useSuspendResumeForDataWedgeSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // A disabled switch is left unchanged, so tapping its row cannot alter a setting the
            // user cannot change directly.
            if (useSuspendResumeForDataWedge.IsEnabled)
            {
                useSuspendResumeForDataWedge.IsToggled = !useSuspendResumeForDataWedge.IsToggled;
            }
        }

        private void useSuspendResumeForDataWedge_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsEnabled changes restyle the row, and other switch property changes are
            // ignored.
            if (e.PropertyName == "IsEnabled")
            {
                if (useSuspendResumeForDataWedge.IsEnabled)
                {
                    useSuspendResumeEffectsView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.Ripple;
                    // This restores the enabled look and undoes the disabled colour set below:
                    // black on iOS, the platform default elsewhere.
                    useSuspendResumeMainLabel.TextColor = Device.RuntimePlatform == Device.iOS ? Color.Black : Color.Default;
                    useSuspendResumeDescriptionLabel.TextColor = Device.RuntimePlatform == Device.iOS ? Color.Black : Color.Default;
                }
                else
                {
                    useSuspendResumeEffectsView.TouchDownEffects = Syncfusion.XForms.EffectsView.SfEffects.None;
                    // The cast fails if the resource holds anything other than a Color.
                    useSuspendResumeMainLabel.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                    useSuspendResumeDescriptionLabel.TextColor = (Color)Application.Current.Resources["DisabledBackgroundColor"];
                }
            }
        }

        private void removeGs1SeparatorsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            removeGs1Separators.IsToggled = !removeGs1Separators.IsToggled;
        }

    }
}
