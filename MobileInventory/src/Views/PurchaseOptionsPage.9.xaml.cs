/*
 * Builds in code the card template for a list of purchase options, as part of the
 * PurchaseOptionsPage partial class. Each card is a Frame holding an SfEffectsView, which wraps a
 * Grid that layers product details under a centered purchased indicator. FindResource supplies
 * styles, fonts and the corner radius, and Translate supplies the fixed texts. When the effects
 * view raises AnimationCompleted, the page's BindingContext SubscriptionSelectedCommand runs with
 * the card's item as its parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

using Syncfusion.XForms.EffectsView;

using MobileInventory.Helpers.Behaviors;
using MobileInventory.ViewModels;
using MobileInventory.Models;
using MobileInventory.Services;


namespace MobileInventory.Views
{
    public partial class PurchaseOptionsPage : ContentPage
    {
        /// <summary>
        /// Looks in the page's own resources first and then in the application's, so a page entry
        /// overrides an application entry with the same key. It returns null if neither has the
        /// key, and callers cast the result, so each key must hold a value of the cast type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Calls the XAML TranslateExtension directly from code, passing null as the service
        /// provider, and casts its result to string.
        /// </summary>
        private static string Translate(string text, bool isUpper = false)
        {
            var extension = new TranslateExtension { Text = text, IsUpper = isUpper };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        private DataTemplate CreatePurchaseOptionTemplate()
        {
            // The factory runs for each item the list materializes, so every card gets its own
            // views, and the bindings below resolve against that item.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = (float)FindResource("DefaultControlCornerRadius"),
                    HasShadow = true
                };
                // Binding IsEnabled on the frame disables the whole card, including its effects
                // view, when the item reports IsAvailable as false.
                frame.SetBinding(VisualElement.IsEnabledProperty, "IsAvailable");

                var effectsView = new SfEffectsView
                {
                    CornerRadius = (float)FindResource("DefaultControlCornerRadius")
                };
                effectsView.SetBinding(SfEffectsView.TouchDownEffectsProperty, "TouchDownEffect");

                var selectedBehavior = new EventToCommandBehavior();
                selectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "AnimationCompleted");
                // Setting the source to the page makes this path resolve against the page's
                // BindingContext instead of the item, so the page-level command is used.
                selectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.SubscriptionSelectedCommand", source: this));
                // A path of "." passes the bound item itself as the command parameter.
                selectedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
                effectsView.Behaviors.Add(selectedBehavior);

                var cardGrid = new Grid();

                var cardContent = new StackLayout();
                // Only the details stack is bound to Opacity, so the purchased overlay added later
                // to the same grid keeps full opacity.
                cardContent.SetBinding(VisualElement.OpacityProperty, "Opacity");

                var header = new StackLayout { Padding = new Thickness(16, 8) };

                var nameLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)) };
                nameLabel.SetBinding(Label.TextProperty, "Product.Name");
                header.Children.Add(nameLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "Product.Description");
                header.Children.Add(descriptionLabel);

                cardContent.Children.Add(header);

                var footer = new Grid
                {
                    BackgroundColor = Color.FromRgb(250, 250, 250),
                    Padding = new Thickness(16, 8)
                };
                // The star column gives the price stack all remaining width, and the auto column
                // fits the GetIt label at the right edge.
                footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var priceStack = new StackLayout { Spacing = 0 };
                Grid.SetColumn(priceStack, 0);

                var priceLabel = new Label { Style = (Style)FindResource("CardPriceLabel") };
                priceLabel.SetBinding(Label.TextProperty, "Product.LocalizedPrice");
                priceStack.Children.Add(priceLabel);

                var freeTrialLabel = new Label
                {
                    Text = (string)Translate("FreeTrial14Days"),
                    FontSize = 12
                };
                freeTrialLabel.SetBinding(VisualElement.IsVisibleProperty, "HasFreeTrial");
                priceStack.Children.Add(freeTrialLabel);

                footer.Children.Add(priceStack);

                var getItLabel = new Label
                {
                    Text = Translate("GetIt", true),
                    Style = (Style)FindResource("CardGoLabel")
                };
                Grid.SetColumn(getItLabel, 1);
                footer.Children.Add(getItLabel);

                cardContent.Children.Add(footer);
                cardGrid.Children.Add(cardContent);

                // Added to the grid after cardContent with no row or column set, so it shares the
                // same cell, draws on top of the details and stays centered.
                var activeStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                var activeIcon = new Label
                {
                    Text = "\uF058",
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    Style = (Style)FindResource("PurchaseActiveLabel"),
                    FontSize = 32
                };
                // The icon and the ActiveText label are both shown only when IsPurchased is true.
                activeIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPurchased");
                activeStack.Children.Add(activeIcon);

                var activeLabel = new Label { Style = (Style)FindResource("PurchaseActiveLabel") };
                activeLabel.SetBinding(Label.TextProperty, "ActiveText");
                activeLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPurchased");
                activeStack.Children.Add(activeLabel);

                cardGrid.Children.Add(activeStack);

                effectsView.Content = cardGrid;
                frame.Content = effectsView;
                return frame;
            });
        }
    }
}
