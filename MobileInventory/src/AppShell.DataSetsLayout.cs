/*
 * Builds the flyout's data-set list as a bindable stack, where each entry in the FlyoutItems
 * collection on DataSetsMenuItem's binding context becomes a row made by CreateFlyoutItemView.
 * Each row binds its background, icon and name to its own entry. A tap sends that entry to the
 * SelectedFlyoutItemCommand on the same context. Until DataSetsMenuItem has a binding context, the
 * list stays empty and taps do nothing.
 */
using MobileInventory.ViewModels;
using MobileInventory.Views;
using Xamarin.Forms;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        private StackLayout CreateDataSetsLayout()
        {
            var layout = new StackLayout();
            // Using DataSetsMenuItem as the source makes the path start at that element's
            // BindingContext rather than the layout's own context.
            layout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("BindingContext.FlyoutItems", source: DataSetsMenuItem));
            BindableLayout.SetItemTemplate(layout, new DataTemplate(CreateFlyoutItemView));
            return layout;
        }

        private View CreateFlyoutItemView()
        {
            var grid = new Grid
            {
                ColumnSpacing = 24,
                Padding = new Thickness(44, 12, 0, 12),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var tapGesture = new TapGestureRecognizer();
            // The row's context is a single entry, so the command is read from the menu item's
            // context instead.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedFlyoutItemCommand", source: DataSetsMenuItem));
            // The "." path passes the whole entry as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            grid.GestureRecognizers.Add(tapGesture);

            Color iconColor = Color.Default;
            // Only Android and iOS get a set icon colour; other platforms keep Color.Default.
            if (Device.RuntimePlatform == Device.Android)
                iconColor = Color.SlateGray;
            else if (Device.RuntimePlatform == Device.iOS)
                iconColor = Color.Black;

            var iconLabel = new Label
            {
                TextColor = iconColor,
                FontSize = 24
            };
            Grid.SetColumn(iconLabel, 0);
            iconLabel.SetBinding(Label.TextProperty, "Icon");
            // As a dynamic resource, the font family updates if the resource behind this key
            // changes at runtime.
            iconLabel.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
            grid.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            return grid;
        }
    }
}
