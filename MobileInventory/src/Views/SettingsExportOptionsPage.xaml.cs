/*
 * A settings page for export options, bound to the SettingsViewModel it is given. When a tap
 * effect finishes animating, the page either prompts for the sharing email address and writes it
 * back to the view model, or flips one of two export switches.
 */
using System;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsExportOptionsPage : ContentPage
    {
        public SettingsExportOptionsPage(SettingsViewModel viewModel)
        {
            // The binding context is set before the XAML loads, so bindings already have the view
            // model when they are created.
            BindingContext = viewModel;
            InitializeComponent();
        }

        async void emailForSharingSfEffectsView_AnimationCompleted(System.Object sender, System.EventArgs e)
        {
            string cancel = AppResources.EmailForSharing;
            string content = AppResources.EmailForSharingExplanation;
            string acceptText = AppResources.Save.ToUpper();
            string cancelText = AppResources.Cancel.ToUpper();
            // A maximum length of -1 lets the prompt accept entries of any length.
            int characterLength = -1;
            string entry;

            // The current address fills the prompt's entry, so the user edits it rather than
            // retyping it.
            var emailForSharing = (BindingContext as SettingsViewModel).EmailForSharing;

            entry = await DisplayPromptAsync(cancel,
                                             content,
                                             acceptText,
                                             cancelText,
                                             null,
                                             characterLength,
                                             Keyboard.Email,
                                             emailForSharing);

            // The prompt returns null when the user cancels, which leaves the address unchanged.
            // An accepted empty string is still stored.
            if (entry != null)
            {
                (BindingContext as SettingsViewModel).EmailForSharing = entry;
            }
        }

        void sumQuantityOnExportSfEffectsView_AnimationCompleted(System.Object sender, System.EventArgs e)
        {
            // Inverting the toggle lets a tap anywhere on the row act like tapping the switch
            // itself.
            sumQuantityOnExport.IsToggled = !sumQuantityOnExport.IsToggled;
        }

        void deleteListOnExportSfEffectsView_AnimationCompleted(System.Object sender, System.EventArgs e)
        {
            deleteListOnExport.IsToggled = !deleteListOnExport.IsToggled;
        }
    }
}
