using MobileInventory.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// A popup that shows a running indicator and the localized message of a resource key while
    /// the page behind it works.
    /// </summary>
    public class LoadingPopup : PopupPage
    {
        public LoadingPopup(string messageKey)
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = (Color)Application.Current.Resources["PrimaryColor"] },
                    new Label { Text = TranslateExtension.GetValueFromDictionary(messageKey), TextColor = Color.White }
                }
            };
        }
    }
}
