/*
 * Shows the import options page bound to a shared settings view model, and toggles the
 * delete-on-import switch when its effects view finishes animating.
 */
using System;
using MobileInventory.ViewModels;

using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class SettingsImportOptionsPage : ContentPage
    {
        public SettingsImportOptionsPage(SettingsViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }

        private void deleteItemsOnImportSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Inverts the current state, so each completed animation flips the switch.
            deleteItemsOnImportSwitch.IsToggled = !deleteItemsOnImportSwitch.IsToggled;
        }
    }
}
