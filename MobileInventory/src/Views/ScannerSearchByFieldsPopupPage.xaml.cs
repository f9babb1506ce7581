/*
 * Popup page bound to a SettingsViewModel passed in by its caller. Its OK-button, background-tap
 * and back-button handlers all clear the binding context before the page is dismissed.
 */
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerSearchByFieldsPopupPage
    {
        public ScannerSearchByFieldsPopupPage(SettingsViewModel settingsViewModel)
        {
            // Set before InitializeComponent so the bindings built while loading the XAML resolve
            // against this view model immediately.
            BindingContext = settingsViewModel;

            InitializeComponent();
        }

        void CleanUp()
        {
            // Detaches the page's bindings from the view model, which comes from outside and may
            // outlive the popup.
            BindingContext = null;
        }

        async void okSfButton_Clicked(object sender, EventArgs e)
        {
            CleanUp();

            // Skips popping when the popup stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await Navigation.PopPopupAsync();
        }

        void ScannerSearchByFields_BackgroundClicked(object sender, EventArgs e)
        {
            CleanUp();
        }

        protected override bool OnBackButtonPressed()
        {
            CleanUp();

            return base.OnBackButtonPressed();
        }
    }
}
