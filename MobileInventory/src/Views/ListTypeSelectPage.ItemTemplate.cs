/*
 * Builds in code the view tree for one row of a list-type selection list: an effects view wrapping
 * a grid with a hidden id label, an icon badge, a name with an optional stock-change glyph, and a
 * bottom separator. Row bindings read the bound item's own properties, while the selection command
 * is read from the page element named "ListTypeSelect". The command fires on the effects view's
 * AnimationCompleted event and receives the item itself. Resources are looked up on the page
 * first, then on the application.
 */
using MobileInventory.Helpers;
using MobileInventory.Helpers.Behaviors;
using MobileInventory.Models;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XlsIO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ListTypeSelectPage : ContentPage
    {
        public ListTypeSelectPage()
        {
            // Loads the XAML part of the page; it must run before the template calls FindByName,
            // or "ListTypeSelect" cannot be found.
            InitializeComponent();
        }

        /// <summary>
        /// Keeps a reference to the page so the template can reach its named elements and
        /// resources; each LoadDataTemplate call builds a new, unshared view tree.
        /// </summary>
        private sealed class ListTypeItemTemplate
        {
            private readonly ListTypeSelectPage page;

            public ListTypeItemTemplate(ListTypeSelectPage page)
            {
                this.page = page;
            }

            internal object LoadDataTemplate()
            {
                var effectsView = new SfEffectsView
                {
                    Padding = new Thickness(0)
                };
                effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0));
                // The row background follows IsSelected through the converter stored under
                // "BoolToSelectionColorConverter".
                effectsView.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: GetResource<IValueConverter>("BoolToSelectionColorConverter")));

                var selectBehavior = new EventToCommandBehavior();
                selectBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "AnimationCompleted");
                // The source is the named page element rather than the row, so the path reads the
                // command from that element's binding context; the row's own binding context is
                // the item.
                selectBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.ListTypeSelectCommand", source: page.FindByName<Element>("ListTypeSelect")));
                // The "." path passes the whole bound item as the command parameter.
                selectBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                effectsView.Behaviors.Add(selectBehavior);

                var itemGrid = new Grid
                {
                    Padding = new Thickness(16, 16, 16, 0)
                };
                // Three columns: the hidden id (Auto, so it adds no width while invisible), the
                // 50-wide badge, and the name, which takes the remaining width.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is fixed at 50, matching the badge width so the badge is square; the Auto
                // row 1 holds only the separator.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Keeps ListTypeId in the row's view tree without showing it.
                var idLabel = new Label
                {
                    IsVisible = false
                };
                Grid.SetColumn(idLabel, 0);
                idLabel.SetBinding(Label.TextProperty, new Binding("ListTypeId"));
                itemGrid.Children.Add(idLabel);

                var iconFrame = new Frame
                {
                    WidthRequest = 50,
                    CornerRadius = GetResource<float>("ListBadgeLargeCornerRadius"),
                    HasShadow = false,
                    Padding = new Thickness(1, 0, 0, 0)
                };
                Grid.SetColumn(iconFrame, 1);
                iconFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));

                var iconGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var iconLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                iconLabel.SetBinding(Label.TextProperty, new Binding("IconText"));
                // The icon text and the glyph below share one grid cell. Their visibility is bound
                // to NotSelected and IsSelected, so only one shows when the item keeps these two
                // opposite.
                iconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
                iconGrid.Children.Add(iconLabel);

                // The glyph uses the font family stored under "FontAwesomeLight", and a fixed
                // color is used instead of a resource.
                var checkLabel = new Label
                {
                    Text = "\uF00C",
                    FontFamily = GetResource<string>("FontAwesomeLight"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.FromHex("#1E88E5")
                };
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                iconGrid.Children.Add(checkLabel);

                iconFrame.Content = iconGrid;
                itemGrid.Children.Add(iconFrame);

                var nameGrid = new Grid
                {
                    Padding = new Thickness(16, 0)
                };
                Grid.SetColumn(nameGrid, 2);
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameGrid.Children.Add(nameLabel);

                var separatorLabel = new Label
                {
                    Text = "•",
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(separatorLabel, 1);
                // The dot is shown or hidden according to StockChangeIcon through
                // "StringEmptyToBoolConverter", which separates the name from the stock-change
                // glyph.
                separatorLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("StockChangeIcon", converter: GetResource<IValueConverter>("StringEmptyToBoolConverter")));
                nameGrid.Children.Add(separatorLabel);

                var stockChangeLabel = new Label
                {
                    FontFamily = GetResource<string>("FontAwesomeLight"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stockChangeLabel, 2);
                stockChangeLabel.SetBinding(Label.TextProperty, new Binding("StockChangeIcon"));
                nameGrid.Children.Add(stockChangeLabel);

                itemGrid.Children.Add(nameGrid);

                // Placed in row 1 and column 2 only, so the line runs under the name and not under
                // the badge.
                var separator = new BoxView
                {
                    Style = GetResource<Style>("ListItemsSeparatorBoxView")
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 2);
                itemGrid.Children.Add(separator);

                effectsView.Content = itemGrid;
                return effectsView;
            }

            /// <summary>
            /// Page resources win over application resources that have the same key. The cast must
            /// match the stored type exactly: GetResource&lt;float&gt; on a boxed double throws
            /// InvalidCastException.
            /// </summary>
            private T GetResource<T>(string key)
            {
                if (page.Resources != null && page.Resources.TryGetValue(key, out var value))
                {
                    return (T)value;
                }

                // The application dictionary is indexed without a check, so a key missing from
                // both dictionaries throws here.
                return (T)Application.Current.Resources[key];
            }
        }
    }
}
