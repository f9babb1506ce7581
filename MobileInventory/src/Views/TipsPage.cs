/*
 * Shows a tips carousel and keeps one shared index in step with it: the buttons move the index and
 * scroll to it, while the scroll handler resets it from the visible items and relabels both
 * buttons.
 */
using System;
using MobileInventory.Helpers.Classes;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using MobileInventory.Resources;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipsPage : ContentPage
    {
        /// <summary>
        /// Current tip index, written by both button handlers and overwritten by every scroll.
        /// </summary>
        int carouselViewNumber;
        public TipsPage()
        {
            // The navigation is not awaited, so the view model and components still get built.
            if (!PreferencesHelpers.GetShouldShowTips())
                Shell.Current.GoToAsync("//lists");
            BindingContext = new TipsViewModel();
            InitializeComponent();
        }
        private async void SkipSfButton_Clicked(object sender, EventArgs e)
        {
            if (carouselViewNumber == 0)
                await Shell.Current.GoToAsync("//lists");
            else
            {
                carouselViewNumber -= 1;
                tipsCarouselView.ScrollTo(carouselViewNumber, -1, ScrollToPosition.MakeVisible, true);
            }
        }
        private async void NextSfButton_Clicked(object sender, EventArgs e)
        {
            // Indices 0 to 2 advance; at 3, storing false makes later constructions skip straight
            // to the lists route.
            if (carouselViewNumber < 3)
            {
                carouselViewNumber += 1;
                tipsCarouselView.ScrollTo(carouselViewNumber, -1, ScrollToPosition.MakeVisible, true);
            }
            else
            {
                Xamarin.Essentials.Preferences.Set("ShouldShowTips", false);
                await Shell.Current.GoToAsync("//lists");
            }
        }
        private void tipsCarouselView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // A negative delta means scrolling back, so the first visible item is taken; otherwise
            // the last.
            carouselViewNumber = (e.HorizontalDelta < 0 || e.VerticalDelta < 0)
                ? e.FirstVisibleItemIndex
                : e.LastVisibleItemIndex;
            tipsCarouselView.Position = carouselViewNumber;
            if (carouselViewNumber < 1)
                skipButton.Text = AppResources.Skip.ToUpper();
            else
                skipButton.Text = AppResources.Previous.ToUpper();
            // From index 3 the label matches the button's finishing branch.
            if (carouselViewNumber > 2)
                nextButton.Text = AppResources.GotIt.ToUpper();
            else
                nextButton.Text = AppResources.Next.ToUpper();
        }
    }
}
