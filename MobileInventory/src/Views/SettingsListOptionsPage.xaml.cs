/*
 * Shows the list-option settings, all bound to one SettingsViewModel passed in by the caller. Each
 * time the page appears it reloads the field names. Tapping an effect view either flips its
 * matching switch or opens a sub-page, and it does so only after the tap animation finishes. Of
 * the sub-pages, only the predefined quantity page receives the shared view model.
 */
using System;
using MobileInventory.ViewModels;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsListOptionsPage : ContentPage
    {
        public SettingsListOptionsPage(SettingsViewModel viewModel)
        {
            // The context is set before InitializeComponent, so the bindings built from the XAML
            // attach to the view model as soon as they are created.
            BindingContext = viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// This also runs when a pushed sub-page is popped, so field names are reloaded on return.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as SettingsViewModel).LoadFieldNames();
        }

        void closeListItemAddOnSaveSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            // Each completed animation inverts the switch once, so one tap flips the setting
            // exactly once.
            closeListItemAddOnSaveSwitch.IsToggled = !closeListItemAddOnSaveSwitch.IsToggled;
        }

        void showCameraFabOnListItemAddSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            showCameraFabOnListItemAddSwitch.IsToggled = !showCameraFabOnListItemAddSwitch.IsToggled;
        }

        void sumExistingListItemQuantitySfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            sumExistingListItemQuantity.IsToggled = !sumExistingListItemQuantity.IsToggled;
        }

        async void listsCardCustomLayoutSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ListsCardCustomLayoutPage());
        }

        async void predefinedQuantityOptionsSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            // The sub-page edits the same view model instance, so its changes are visible here
            // without reloading.
            await Navigation.PushAsync(new SettingsPredefinedQuantityOptionsPage(this.BindingContext as SettingsViewModel));
        }

        async void focusedFieldOnNewListItemSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsFocusedFieldOnNewListItemPage());
        }

        async void focusedTabOnListDetailSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsFocusedTabOnListDetailPage());
        }
    }
}
