/*
 * Builds, in code, the card that shows one purchase option, for use as a template whose binding
 * context is a single option item. A Frame wraps an SfEffectsView, which holds one Grid that
 * stacks the product text and price row beneath a centered "purchased" overlay. Most bindings
 * resolve against the item, but the selection command comes from the page's named
 * "PurchaseOptions" element. Resources are looked up first on the page, then on the application.
 */
using MobileInventory.Helpers.Behaviors;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class PurchaseOptionsPage : ContentPage
    {
        internal object LoadDataTemplate()
        {
            // The (float) casts unbox directly, so the resource must be stored as a float or an
            // InvalidCastException is thrown.
            var frame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = (float)FindTemplateResource("DefaultControlCornerRadius"),
                HasShadow = true,
            };
            // Disabling the frame also disables its children, so an unavailable item cannot be
            // touched.
            frame.SetBinding(VisualElement.IsEnabledProperty, "IsAvailable");

            var effectsView = new SfEffectsView
            {
                CornerRadius = (float)FindTemplateResource("DefaultControlCornerRadius"),
            };
            effectsView.SetBinding(SfEffectsView.TouchDownEffectsProperty, "TouchDownEffect");

            var selectBehavior = new EventToCommandBehavior
            {
                EventName = "AnimationCompleted",
            };
            // The binding source is the named element, not the item, so the command is read from
            // that element's BindingContext.
            selectBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                new Binding("BindingContext.ProductSelectedCommand", source: this.FindByName<Element>("PurchaseOptions")));
            // The "." path passes the item itself as the command parameter.
            selectBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            // The command runs once the touch animation has completed, not on touch down.
            effectsView.Behaviors.Add(selectBehavior);

            var cardGrid = new Grid();

            var cardContent = new StackLayout();
            // Only the content is dimmed; the overlay added later stays at full opacity.
            cardContent.SetBinding(VisualElement.OpacityProperty, "Opacity");

            var textStack = new StackLayout
            {
                Padding = new Thickness(16, 8),
            };

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
            };
            nameLabel.SetBinding(Label.TextProperty, "Product.Name");
            textStack.Children.Add(nameLabel);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Label.TextProperty, "Product.Description");
            textStack.Children.Add(descriptionLabel);

            cardContent.Children.Add(textStack);

            var priceGrid = new Grid
            {
                BackgroundColor = new Color(0.9803921580314636, 0.9803921580314636, 0.9803921580314636, 1),
                Padding = new Thickness(16, 8),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                },
            };

            var priceLabel = new Label();
            Grid.SetColumn(priceLabel, 0);
            priceLabel.SetBinding(Label.TextProperty, "Product.LocalizedPrice");
            priceLabel.Style = (Style)FindTemplateResource("CardPriceLabel");
            priceGrid.Children.Add(priceLabel);

            var goLabel = new Label();
            Grid.SetColumn(goLabel, 1);
            var getItText = new TranslateExtension
            {
                IsUpper = true,
                Text = "GetIt",
            };
            // The translated text is read once and assigned, not bound, so it is fixed when the
            // card is built.
            goLabel.Text = (string)((Xamarin.Forms.Xaml.IMarkupExtension)getItText).ProvideValue(null);
            goLabel.Style = (Style)FindTemplateResource("CardGoLabel");
            priceGrid.Children.Add(goLabel);

            cardContent.Children.Add(priceGrid);
            // The content and the overlay stack have no row or column set, so both share the
            // grid's single cell and overlap.
            cardGrid.Children.Add(cardContent);

            var activeStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            var activeIconLabel = new Label
            {
                Text = "\uf058",
                FontFamily = (string)FindTemplateResource("FontAwesomeLight"),
                Style = (Style)FindTemplateResource("PurchaseActiveLabel"),
                FontSize = 32,
            };
            // The icon and the text share the same condition, so they appear and hide together.
            activeIconLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPurchased");
            activeStack.Children.Add(activeIconLabel);

            var activeTextLabel = new Label();
            activeTextLabel.SetBinding(Label.TextProperty, "ActiveText");
            activeTextLabel.Style = (Style)FindTemplateResource("PurchaseActiveLabel");
            activeTextLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPurchased");
            activeStack.Children.Add(activeTextLabel);

            cardGrid.Children.Add(activeStack);

            effectsView.Content = cardGrid;
            frame.Content = effectsView;
            return frame;
        }

        private object FindTemplateResource(string key)
        {
            // The page dictionary is checked first, so a page-level key overrides an
            // application-level key of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
