/*
 * Settings page offering four layout configuration screens; when an effects view's animation
 * completes, its handler pushes a newly created configuration page onto the navigation stack.
 */
using MobileInventory.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsCustomLayoutsPage : ContentPage
    {
        public SettingsCustomLayoutsPage()
        {
            // Builds the XAML-declared controls for this page.
            InitializeComponent();
        }

        /// <summary>
        /// Acting on AnimationCompleted rather than the tap lets the touch effect finish before
        /// navigation starts.
        /// </summary>
        private async void ItemFieldsOrderSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            // Each event creates a new page instance, so repeated completions stack separate
            // pages.
            await Navigation.PushAsync(new ItemFieldsConfigurationPage());
        }

        private async void ExamineItemsFieldsOrderSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ItemsExamineFieldConfigurationPage());
        }

        private async void itemsCardCustomLayoutSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ItemsCardCustomLayoutPage());
        }

        private async void listsCardCustomLayoutSfEffectsView_AnimationCompleted(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ListsCardCustomLayoutPage());
        }
    }
}
