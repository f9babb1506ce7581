/*
 * Builds the Shell flyout's visuals in code: a platform-dependent header spacer, one
 * icon-and-title row shared by flyout items and menu items, and a zero-height placeholder for
 * hidden entries. Each row binds Icon and Title on its binding context and takes a named style,
 * looked up first on the shell and then on the application.
 */
using Xamarin.Forms;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        private DataTemplate CreateFlyoutHeaderTemplate()
        {
            return new DataTemplate(() => new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 24d : 0d
            });
        }

        private DataTemplate CreateFlyoutItemTemplate()
        {
            // Items and menu items share one row factory, so a layout change applies to both.
            return new DataTemplate(CreateFlyoutRow);
        }

        private DataTemplate CreateMenuItemTemplate()
        {
            return new DataTemplate(CreateFlyoutRow);
        }

        private DataTemplate CreateHiddenItemTemplate()
        {
            return new DataTemplate(() => new Label { HeightRequest = 0d });
        }

        private Grid CreateFlyoutRow()
        {
            var grid = new Grid
            {
                Padding = new Thickness(16d),
                ColumnSpacing = 24d,
                RowSpacing = 0d,
                Style = FindStyle("FlyoutItemStyle")
            };
            // The icon column is fixed at 40 units and the title column takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image { VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, "Icon");
            Grid.SetColumn(icon, 0);
            grid.Children.Add(icon);

            var title = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            title.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(title, 1);
            grid.Children.Add(title);

            return grid;
        }

        private Style FindStyle(string key)
        {
            // Shell resources win over application resources for the same key, and a missing key
            // or a non-Style value yields null, leaving the row unstyled.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
