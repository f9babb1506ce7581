/*
 * Builds in code the view for one row of a list's items: an effects view wrapping a grid with a
 * hidden id, a badge, the name and field text, quantity buttons and a separator. Data shown in the
 * row binds to the row's own item, while every command binds to the page's view model through
 * BindingContext paths with the page as source, and passes the row item as its parameter. Styles,
 * fonts and the badge corner radius come from FindStaticResource, which looks in the page's
 * resources before the application's.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ListDetailPage : ContentPage
    {
        // Item template of the list items collection view
        private object LoadListItemTemplate()
        {
            // The root effects view is the row's touch surface: a release runs the tap command and
            // a long press runs the long-press command, each given the row's item.
            var listItemsCollectionViewItem = new SfEffectsView
            {
                StyleId = "listItemsCollectionViewItem",
                Style = (Style)FindStaticResource("EffectViewInCollection"),
                Padding = new Thickness(8, 0)
            };
            // The selection highlight follows the item's IsSelected, the same value that shows the
            // check mark in the badge below.
            listItemsCollectionViewItem.SetBinding(SfEffectsView.IsSelectedProperty, new Binding("IsSelected") { FallbackValue = new Binding("IsSelection") });
            listItemsCollectionViewItem.SetBinding(SfEffectsView.TouchDownEffectsProperty, new Binding("TouchDownEffect"));
            // Source is the page, so "BindingContext.X" resolves on the page's view model instead
            // of on the row item, which is this row's own binding context.
            listItemsCollectionViewItem.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: this));
            // "." passes the whole row item, so the command knows which item was long-pressed.
            listItemsCollectionViewItem.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
            listItemsCollectionViewItem.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: this));
            listItemsCollectionViewItem.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));

            // Four columns: hidden id, badge, text taking the remaining width, and quantity
            // controls. Three rows: badge, text and quantity span the first two, and the last
            // holds only the separator.
            var itemGrid = new Grid { RowSpacing = 0 };
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Hidden item id
            var idLabel = new Label { IsVisible = false };
            Grid.SetColumn(idLabel, 0);
            idLabel.SetBinding(Label.TextProperty, new Binding("ListItemId"));
            itemGrid.Children.Add(idLabel);

            // Badge with image or check mark
            var badgeFrame = new Frame
            {
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = (float)FindStaticResource("ListBadgeCornerRadius"),
                HasShadow = false,
                Padding = new Thickness(1, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(badgeFrame, 1);
            Grid.SetRow(badgeFrame, 0);
            // Spanning both upper rows centres the 40 by 40 badge against the full height of the
            // text block.
            Grid.SetRowSpan(badgeFrame, 2);
            badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));

            var badgeTap = new TapGestureRecognizer();
            // Tapping the badge runs the page view model's badge command with this row's item,
            // apart from the row's own tap command.
            badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: this));
            badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            badgeFrame.GestureRecognizers.Add(badgeTap);

            // The negative left margin offsets the frame's one-unit left padding, so the inner
            // grid sits flush with the frame's left edge.
            var badgeGrid = new Grid { Margin = new Thickness(-1, 0, 0, 0) };

            // The placeholder, image and check mark share one cell and overlap; the image, added
            // later, is drawn above the placeholder, so the placeholder glyph shows where the
            // image draws nothing.
            var placeholderLabel = new Label
            {
                Text = "\uF03E",
                FontFamily = (string)FindStaticResource("FontAwesomeLight"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Placeholder and image both follow NotSelected, and the check mark follows
            // IsSelected, so each state shows one set of badge contents.
            placeholderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
            badgeGrid.Children.Add(placeholderLabel);

            var itemImage = new Image { Aspect = Aspect.AspectFill };
            itemImage.SetBinding(Image.SourceProperty, new Binding("Image"));
            itemImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
            badgeGrid.Children.Add(itemImage);

            var checkLabel = new Label
            {
                Text = "\uF00C",
                FontFamily = (string)FindStaticResource("FontAwesomeLight"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#1E88E5"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            badgeGrid.Children.Add(checkLabel);

            badgeFrame.Content = badgeGrid;
            itemGrid.Children.Add(badgeFrame);

            // Name and fields
            var textStack = new StackLayout
            {
                Padding = new Thickness(16, 12),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // Column 2 is Star-sized, so the text takes whatever width the badge and quantity
            // columns leave.
            Grid.SetColumn(textStack, 2);
            Grid.SetRow(textStack, 0);
            Grid.SetRowSpan(textStack, 2);

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            textStack.Children.Add(nameLabel);

            var fieldsLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            fieldsLabel.SetBinding(Label.TextProperty, new Binding("ItemFields"));
            textStack.Children.Add(fieldsLabel);

            itemGrid.Children.Add(textStack);

            // Quantity with plus and minus buttons
            var quantityStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(quantityStack, 3);
            Grid.SetRow(quantityStack, 0);
            Grid.SetRowSpan(quantityStack, 2);

            var quantityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
            quantityStack.Children.Add(quantityLabel);

            var plusMinusGrid = new Grid { RowSpacing = 0 };
            // The width comes from the page view model, so every row's button column gets the same
            // width and changes together.
            plusMinusGrid.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.MinusPlusGridWidth", source: this));
            // Two equal Star rows split the row height, with plus on top and minus below.
            plusMinusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            plusMinusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var plusButton = new SfButton
            {
                Text = "\uF067",
                Style = (Style)FindStaticResource("QuantityPlusMinusButton")
            };
            Grid.SetRow(plusButton, 0);
            plusButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.QuantityPlusCommand", source: this));
            // Both buttons send the row item, so the view model changes that item's quantity.
            plusButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            plusMinusGrid.Children.Add(plusButton);

            var minusButton = new SfButton
            {
                Text = "\uF068",
                Style = (Style)FindStaticResource("QuantityPlusMinusButton")
            };
            Grid.SetRow(minusButton, 1);
            minusButton.SetBinding(SfButton.CommandProperty, new Binding("BindingContext.QuantityMinusCommand", source: this));
            minusButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
            plusMinusGrid.Children.Add(minusButton);

            quantityStack.Children.Add(plusMinusGrid);
            itemGrid.Children.Add(quantityStack);

            // Separator
            var separator = new BoxView { Style = (Style)FindStaticResource("ListItemsSeparatorBoxView") };
            Grid.SetRow(separator, 2);
            // Starting at column 2 and spanning two columns, the separator begins under the text
            // and leaves the badge area without a line.
            Grid.SetColumn(separator, 2);
            Grid.SetColumnSpan(separator, 2);
            itemGrid.Children.Add(separator);

            listItemsCollectionViewItem.Content = itemGrid;
            return listItemsCollectionViewItem;
        }

        /// <summary>
        /// Returns the value for the key from the page's resources, else the application's, else
        /// null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Callers cast the result directly: the Style and string casts yield null when the key
            // is missing, but the float cast for the corner radius throws unless the resource
            // exists and holds a float.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The application check guards the case where no application instance is running.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
