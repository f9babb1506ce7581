using MobileInventory.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    /// <summary>
    /// SettingsItemOptionsPage class
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsItemOptionsPage : ContentPage
    {
        /// <summary>
        /// SettingsItemOptionsPage constructor for setting fields
        /// </summary>
        public SettingsItemOptionsPage(SettingsViewModel viewModel)
        {
            // The view model is set before the XAML is built, so the elements created by
            // InitializeComponent pick up this context as they are added.
            BindingContext = viewModel;
         
            InitializeComponent();
        }

        /// <summary>
        /// This method triggers when ItemFields tapped
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private async void ItemFieldsOrderSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            // This runs when the tap animation completes, so the page opens after the effect has
            // played. Each completion pushes a new page instance.
            await this.Navigation.PushAsync(new ItemFieldsConfigurationPage());
        }

        /// <summary>
        /// This method triggers when ItemCardCustomLayout tapped
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private async void itemsCardCustomLayoutSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            // Same pattern as the fields option: navigation waits for the effect's animation to
            // finish.
            await this.Navigation.PushAsync(new ItemsCardCustomLayoutPage());
        }
    }

}
