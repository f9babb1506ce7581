/*
 * Builds the item template for stock-change-type chips: each item becomes a rounded button showing
 * the item's name and colours, and tapping it runs the list's selection command with that item;
 * the corner radius resource is looked up on the page before the application.
 */
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// Interaction logic for ListAddPage
    /// </summary>
    public partial class ListAddPage : Xamarin.Forms.ContentPage
    {
        private DataTemplate CreateStockChangeTypeTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own button.
            return new DataTemplate(() =>
            {
                var button = new Button
                {
                    CornerRadius = (int)(OnPlatform<int>)FindStaticResource("ChipButtonCornerRadius"),
                    Padding = new Thickness(12, 0),
                    Margin = new Thickness(4),
                    HeightRequest = 32,
                    FontSize = 14
                };

                button.SetBinding(Button.TextProperty, "Name");
                button.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                button.SetBinding(Button.TextColorProperty, "TextColor");
                // Each button's binding context is its item, so the command is read from the
                // ListAdd element's binding context instead.
                button.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.ListStockChangeTypeSelectedCommand", source: ListAdd));
                // The "." path passes the whole bound item as the parameter.
                button.SetBinding(Button.CommandParameterProperty, ".");

                return button;
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // If neither dictionary has the key, value is left null.
            Application.Current.Resources.TryGetValue(key, out value);
            return value;
        }
    }
}
