/*
 * Shows the search option settings, bound to a SettingsViewModel passed in by the caller. Tapping
 * a row's effects view runs a handler after its animation finishes: it flips a switch, opens a
 * sub-page or popup, or asks for a number. The same view model instance goes to the input method
 * popup and the nonexistent-item page, so their changes share state with this page.
 */
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.EffectsView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSearchOptionsPage : ContentPage
    {
        public SettingsSearchOptionsPage(SettingsViewModel viewModel)
        {
            // The binding context is set before InitializeComponent so the bindings declared in
            // XAML find the view model as soon as they are created.
            BindingContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// This runs on every appearance, including a return from a pushed sub-page, so the field
        /// names are reloaded each time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as SettingsViewModel).LoadFieldNames();
        }

        private async void inputMethodSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InputMethodSelectPopupPage((BindingContext as SettingsViewModel)));
        }

        private void searchItemsDirectlyOnDbSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Inverting the switch itself lets the whole row act as the switch.
            searchItemsDirectlyOnDbSwitch.IsToggled = !searchItemsDirectlyOnDbSwitch.IsToggled;
        }

        private async void scannerSearchByFieldsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ScannerSearchByFieldsPage());
        }

        private async void keyboardSearchByFieldsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new KeyboardSearchByFieldsPage());
        }

        private async void showSpecifiedNumberOfResultsOnSearchSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            string title = AppResources.ShowSpecificNumberOfResultsOnSearch;
            string message = AppResources.ShowSpecificNumberOfResultsOnSearchExplanation;
            string saveBtnText = AppResources.Save.ToUpper();
            string cancelBtnText = AppResources.Cancel.ToUpper();
            // A maxLength of -1 puts no length limit on the prompt's entry.
            int maxLength = -1;
            int specifiedNumberOfResultsOnSearch = -1;
            // The current value is shown as the prompt's starting text.
            string oldValue = (BindingContext as SettingsViewModel).NumberOfResultsOnSearch.ToString();

            // Cancel returns null and TryParse fails on it, as on empty or non-numeric text, so
            // the setting stays unchanged; typing "25" sets it to 25.
            if (int.TryParse(await DisplayPromptAsync(title, message, saveBtnText, cancelBtnText, null, maxLength, Keyboard.Numeric, oldValue), out specifiedNumberOfResultsOnSearch))
            {
                (BindingContext as SettingsViewModel).NumberOfResultsOnSearch = specifiedNumberOfResultsOnSearch;
            }
        }

        private async void nonexistentItemOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsNonexistentItemOptionsPage(BindingContext as SettingsViewModel));
        }

        private void useWildcardCharacterBarcodeSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            useWildcardCharacterBarcodeSwitch.IsToggled = !useWildcardCharacterBarcodeSwitch.IsToggled;
        }
    }
}
