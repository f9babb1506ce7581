/*
 * Serves as the settings menu page. It builds one SettingsViewModel as its binding context and
 * refreshes the view model's field names each time the page shows. Each handler opens a settings
 * sub-page once its tile's touch animation ends. Seven of the sub-pages receive this same view
 * model instance, so they share its state with this page; the backup/restore and custom layouts
 * pages get none.
 */
using System;
using MobileInventory.Models;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            // The binding context is set before InitializeComponent, so the bindings that the XAML
            // creates can resolve against the view model at once.
            BindingContext = new SettingsViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // LoadFieldNames runs on every appearance, including the return from a pushed
            // sub-page, not only on first display.
            base.OnAppearing();
            (BindingContext as SettingsViewModel).LoadFieldNames();
        }

        /// <summary>
        /// Navigation waits for AnimationCompleted rather than the tap, so the touch effect
        /// finishes before the new page covers it.
        /// </summary>
        private async void backupRestoreSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BackupRestorePage());
        }

        private async void customLayoutsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsCustomLayoutsPage());
        }

        private async void scanOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // The shared view model instance is passed, not a new one.
            await Navigation.PushAsync(new SettingsScanOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void searchOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsSearchOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void listOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsListOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void systemOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsSystemOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void importOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsImportOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void exportOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsExportOptionsPage(BindingContext as SettingsViewModel));
        }

        private async void itemOptionsSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsItemOptionsPage(BindingContext as SettingsViewModel));
        }
    }
}
