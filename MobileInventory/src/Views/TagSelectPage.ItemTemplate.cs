/*
 * Builds, in code, the row template for the tag list on TagSelectPage. Each row is a touch-effect
 * container holding a two-row grid with a hidden id, a tappable badge, the tag name and a
 * separator. Taps, long presses and badge taps bind to commands on the BindingContext of
 * TagSelect, and each command receives the row's item as its parameter. Colours, text and
 * visibility bind to the item itself. Styles, the font family and the converter come through
 * FindResource, which looks in the page's resources before the application's.
 */
using MobileInventory.Services;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfListView.XForms;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlFilePath("Views\\TagSelectPage.xaml")]
    public partial class TagSelectPage : ContentPage
    {
        private DataTemplate CreateTagItemTemplate()
        {
            // The factory runs once for each realized row, so every row gets its own views and
            // bindings; only the looked-up resources are shared between rows.
            return new DataTemplate(() =>
            {
                var effectsView = new SfEffectsView
                {
                    Padding = new Thickness(0)
                };
                effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0));
                // Command paths go through TagSelect's BindingContext rather than the row's,
                // because a row's BindingContext is its item; the "." parameter binding hands that
                // item to the command.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: TagSelect));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: TagSelect));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));
                effectsView.SetValue(SfEffectsView.LongPressEffectsProperty, SfEffects.Scale);
                // Row background follows IsSelected through the converter; if the key is not
                // found, the cast gives null and the binding runs with no converter.
                effectsView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolToSelectionColorConverter")));

                var rowGrid = new Grid
                {
                    Padding = new Thickness(16, 16, 16, 0)
                };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is fixed at 50, matching the badge's WidthRequest, so the badge fills a 50
                // by 50 area; row 1 holds only the separator.
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var idLabel = new Label
                {
                    IsVisible = false
                };
                Grid.SetColumn(idLabel, 0);
                idLabel.SetBinding(Label.TextProperty, new Binding("TagsId"));
                rowGrid.Children.Add(idLabel);

                var badgeFrame = new Frame
                {
                    WidthRequest = 50,
                    CornerRadius = (float)FindResource("ListBadgeLargeCornerRadius"),
                    HasShadow = false,
                    Padding = new Thickness(1, 0, 0, 0)
                };
                Grid.SetColumn(badgeFrame, 1);
                badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));

                var badgeTap = new TapGestureRecognizer();
                badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: TagSelect));
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                badgeFrame.GestureRecognizers.Add(badgeTap);

                var badgeGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var iconLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                iconLabel.SetBinding(Label.TextProperty, new Binding("IconText"));
                // The icon and the check mark below share the single cell of badgeGrid; which one
                // shows depends on the item's NotSelected and IsSelected values.
                iconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
                badgeGrid.Children.Add(iconLabel);

                var checkLabel = new Label
                {
                    Text = "\uF00C",
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.FromHex("#1E88E5")
                };
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                badgeGrid.Children.Add(checkLabel);

                badgeFrame.Content = badgeGrid;
                rowGrid.Children.Add(badgeFrame);

                var nameLabel = new Label
                {
                    FontSize = 16,
                    Padding = new Thickness(16, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                rowGrid.Children.Add(nameLabel);

                var separator = new BoxView
                {
                    Style = (Style)FindResource("ListItemsSeparatorBoxView")
                };
                // Placed in row 1, column 2 with a span of 1, the separator runs only under the
                // name and not under the badge.
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 2);
                Grid.SetColumnSpan(separator, 1);
                rowGrid.Children.Add(separator);

                effectsView.Content = rowGrid;
                return effectsView;
            });
        }

        /// <summary>
        /// Looks in this page's resource dictionary first, then in the application's. It returns
        /// null when neither has the key, so each caller's cast decides what a missing key does.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
	}
}
