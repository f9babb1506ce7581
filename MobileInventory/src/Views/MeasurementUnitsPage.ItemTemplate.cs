/*
 * Builds, in code, the visual tree for one row of the measurement units list and returns it as an
 * effects view whose content is a five-column grid. Fonts, converters, corner radii and the
 * separator style are looked up by key through GetStaticResource, which checks the page first and
 * then the application. Row data binds to each item's own properties. The tap, long-press and
 * badge commands, and the menu's visibility, bind through MeasurementUnits to its binding context,
 * so one set of commands on that context serves every row and receives the row item as its
 * parameter.
 */
using MobileInventory.Helpers.Controls;
using MobileInventory.ViewModels;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class MeasurementUnitsPage : ContentPage
    {

        /// <summary>
        /// Searches the page's own dictionary before the application's, and returns null when
        /// neither has the key. Callers cast the result directly, so a missing float or int
        /// resource makes the unboxing cast throw. A missing string, style or converter just leaves
        /// the property null.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        // Item template of the measurement units list.
        private object LoadMeasurementUnitTemplate()
        {
            var effectsView = new SfEffectsView();
            effectsView.Padding = new Thickness(16, 16, 4, 0);
            effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0));
            effectsView.SetValue(SfEffectsView.RippleAnimationDurationProperty, 400d);
            effectsView.SetBinding(SfEffectsView.IsSelectedProperty, new Binding("IsSelected") { FallbackValue = new Binding("IsSelection") });
            effectsView.SetBinding(SfEffectsView.TouchDownEffectsProperty, new Binding("TouchDownEffect"));
            // Giving MeasurementUnits as the source makes the command path resolve on that
            // element's binding context rather than on the row item. The "." parameter binding on
            // the next line passes the row item itself, so the handler receives the unit that was
            // long-pressed.
            effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: MeasurementUnits));
            effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
            effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: MeasurementUnits));
            effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));
            // The row background follows the item's IsSelected flag through the converter stored
            // under this key.
            effectsView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", BindingMode.TwoWay, (IValueConverter)GetStaticResource("BoolToSelectionColorConverter")));

            // The columns hold, in order, a hidden id, the badge, the name taking the remaining
            // width, the default marker and the menu button. The rows are a fixed 40-unit top row
            // matching the 40-wide badge, a stretching middle row, and an auto row holding the
            // separator.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // This label is never shown and only carries MeasurementUnitId in the row's tree.
            var idLabel = new Label { IsVisible = false };
            Grid.SetColumn(idLabel, 0);
            idLabel.SetBinding(Label.TextProperty, new Binding("MeasurementUnitId"));
            grid.Children.Add(idLabel);

            var badgeFrame = new Frame
            {
                WidthRequest = 40,
                HasShadow = false,
                Padding = new Thickness(1, 0, 0, 0)
            };
            Grid.SetColumn(badgeFrame, 1);
            Grid.SetRow(badgeFrame, 0);
            badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));
            badgeFrame.CornerRadius = (float)GetStaticResource("ListBadgeCornerRadius");
            // A tap on the badge runs BadgeTapCommand from the list's binding context, with the
            // row item as parameter.
            var badgeTap = new TapGestureRecognizer();
            badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: MeasurementUnits));
            badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            badgeFrame.GestureRecognizers.Add(badgeTap);

            var badgeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The badge text and the check mark share the same cell of badgeGrid. BadgeText shows
            // while NotSelected is true, and the check shows while IsSelected is true.
            var badgeLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            badgeLabel.SetBinding(Label.TextProperty, new Binding("BadgeText"));
            badgeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
            badgeGrid.Children.Add(badgeLabel);

            var checkLabel = new Label
            {
                Text = "\uF00C",
                FontFamily = (string)GetStaticResource("FontAwesomeLight"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#1E88E5")
            };
            checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            badgeGrid.Children.Add(checkLabel);

            badgeFrame.Content = badgeGrid;
            grid.Children.Add(badgeFrame);

            // The name spans rows 0 and 1 and is centred across both. The negative top margin then
            // shifts it up 8 units.
            var nameGrid = new Grid
            {
                Padding = new Thickness(16, 0),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -8, 0, 0)
            };
            Grid.SetColumn(nameGrid, 2);
            Grid.SetRow(nameGrid, 0);
            Grid.SetRowSpan(nameGrid, 2);
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameLabel = new Label { FontSize = 16 };
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameGrid.Children.Add(nameLabel);
            grid.Children.Add(nameGrid);

            var defaultStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(defaultStack, 3);
            Grid.SetRow(defaultStack, 0);
            Grid.SetRowSpan(defaultStack, 2);

            var defaultLabel = new Label
            {
                Text = "\uF058",
                FontFamily = (string)GetStaticResource("FontAwesomeRegular")
            };
            // The marker is visible only for items whose IsDefault is true.
            defaultLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDefault"));
            defaultStack.Children.Add(defaultLabel);
            grid.Children.Add(defaultStack);

            var menuStack = new StackLayout();
            Grid.SetColumn(menuStack, 4);
            Grid.SetRow(menuStack, 0);
            Grid.SetRowSpan(menuStack, 2);
            // Visibility of the whole menu column is read from the list's binding context, so it
            // is one page-level switch rather than a per-item value.
            menuStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsContextMenuButtonVisible", source: MeasurementUnits));

            var contextMenuButton = new Button
            {
                Text = "\uF142",
                FontFamily = (string)GetStaticResource("FontAwesomeLight"),
                WidthRequest = 50,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                CornerRadius = (int)GetStaticResource("ContextMenuButtonCornerRadius"),
                TextColor = Color.Black
            };
            // With no source, "BackgroundColor" is read from the row item and not from the button.
            // The button is disabled whenever the item's NotSelected is false.
            contextMenuButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            contextMenuButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("NotSelected"));
            contextMenuButton.Clicked += contextMenuButton_Clicked;
            menuStack.Children.Add(contextMenuButton);
            grid.Children.Add(menuStack);

            // The separator starts at the name column and spans it plus the two right-hand
            // columns, 2 through 4. This leaves the id and badge columns without a line.
            var separator = new BoxView { Style = (Style)GetStaticResource("ListItemsSeparatorBoxView") };
            Grid.SetRow(separator, 2);
            Grid.SetColumn(separator, 2);
            Grid.SetColumnSpan(separator, 3);
            grid.Children.Add(separator);

            // The grid becomes the effects view's only content, and the effects view is the root
            // returned for each row.
            effectsView.Content = grid;
            return effectsView;
        }
    }
}
