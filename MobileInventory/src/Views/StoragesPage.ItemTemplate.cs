/*
 * Builds, in code, the visual tree for one storage entry in a collection: a touch-effects wrapper
 * around a grid with a hidden id label, a tappable badge, name and "currently selected" text, an
 * optional context-menu button and a separator. Item-level values bind to the entry's own binding
 * context. Commands and menu visibility bind through the element named "Storages" on the root
 * page, so they come from the page's binding context rather than from the item. Styles, corner
 * radii and the icon font are looked up by key through GetResource, which tries the root page's
 * resources before the application's.
 */
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class StoragesPage : ContentPage
    {
        private sealed partial class StorageItemTemplateLoader
        {
            /// <summary>
            /// Each call creates a new set of views and returns the outer effects view as the
            /// item's root, so no instances are shared between items.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Resolved once and reused as the binding source for every page-level command
                // below; the "BindingContext." prefix on those paths reads the named element's
                // context, not the item's.
                object storages = root.FindByName("Storages");

                var effectsView = new SfEffectsView();
                effectsView.Style = (Style)GetResource("EffectViewInCollection");
                effectsView.SetBinding(SfEffectsView.IsSelectedProperty, new Binding("IsSelected") { FallbackValue = new Binding("IsSelection") });
                effectsView.SetBinding(SfEffectsView.TouchDownEffectsProperty, new Binding("TouchDownEffect"));
                // Both the long-press and tap-up commands receive the item itself as their
                // parameter through the "." binding path.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: storages));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: storages));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));

                // Four columns: a hidden id in 0, a 40-wide badge in 1, text taking the remaining
                // width in 2 and the menu in 3. Rows are a fixed 40-unit top row, a star row, and
                // an auto row for the separator.
                var itemGrid = new Grid();
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var storageIdLabel = new Label();
                Grid.SetColumn(storageIdLabel, 0);
                storageIdLabel.SetBinding(Label.TextProperty, "StorageId");
                // Kept in the tree but hidden, so the storage id stays bound without taking
                // visible space.
                storageIdLabel.IsVisible = false;
                itemGrid.Children.Add(storageIdLabel);

                var badgeFrame = new Frame();
                Grid.SetColumn(badgeFrame, 1);
                Grid.SetRow(badgeFrame, 0);
                badgeFrame.WidthRequest = 40d;
                badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, "IconBackgroundColor");
                badgeFrame.CornerRadius = (float)GetResource("ListBadgeCornerRadius");
                badgeFrame.HasShadow = false;
                badgeFrame.Padding = new Thickness(1, 0, 0, 0);

                // The badge has its own tap command from the page context, separate from the
                // tap-up command on the effects view, and also passes the item as its parameter.
                var badgeTap = new TapGestureRecognizer();
                badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: storages));
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                badgeFrame.GestureRecognizers.Add(badgeTap);

                // Both labels go into the same single cell and overlap; visibility bindings decide
                // which one shows.
                var badgeGrid = new Grid();
                badgeGrid.HorizontalOptions = LayoutOptions.Center;
                badgeGrid.VerticalOptions = LayoutOptions.Center;

                var badgeTextLabel = new Label();
                badgeTextLabel.SetBinding(Label.TextProperty, "BadgeText");
                badgeTextLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                // The badge text is shown when NotSelected is true, and the check glyph below when
                // IsSelected is true, so the two are expected to alternate.
                badgeTextLabel.SetBinding(VisualElement.IsVisibleProperty, "NotSelected");
                badgeGrid.Children.Add(badgeTextLabel);

                var selectedIconLabel = new Label();
                selectedIconLabel.Text = "\uF00C";
                selectedIconLabel.FontFamily = (string)GetResource("FontAwesomeLight");
                selectedIconLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                selectedIconLabel.TextColor = Color.FromRgba((byte)(30), (byte)(136), (byte)(229), (byte)(255));
                selectedIconLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                badgeGrid.Children.Add(selectedIconLabel);

                badgeFrame.Content = badgeGrid;
                itemGrid.Children.Add(badgeFrame);

                var textGrid = new Grid();
                Grid.SetColumn(textGrid, 2);
                Grid.SetRow(textGrid, 0);
                // Spans the 40-unit row and the star row so long names can grow downward beside
                // the badge.
                Grid.SetRowSpan(textGrid, 2);
                textGrid.Padding = new Thickness(16, 0);
                textGrid.RowSpacing = 0d;
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.FontSize = 16d;
                nameLabel.FontAttributes = FontAttributes.Bold;
                textGrid.Children.Add(nameLabel);

                var currentGrid = new Grid();
                Grid.SetRow(currentGrid, 1);
                // The icon-and-caption line is shown only for the entry whose IsCurrentSelected is
                // true.
                currentGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCurrentSelected");
                currentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                currentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var currentIconLabel = new Label();
                Grid.SetColumn(currentIconLabel, 0);
                currentIconLabel.Text = "\uF058";
                currentIconLabel.FontFamily = (string)GetResource("FontAwesomeLight");
                currentIconLabel.VerticalOptions = LayoutOptions.Center;
                currentGrid.Children.Add(currentIconLabel);

                var currentTextLabel = new Label();
                Grid.SetColumn(currentTextLabel, 1);
                // Translated once while the template is built and assigned as plain text, not
                // bound.
                currentTextLabel.Text = (string)new TranslateExtension { Text = "CurrentlySelected" }.ProvideValue(null);
                currentGrid.Children.Add(currentTextLabel);

                textGrid.Children.Add(currentGrid);
                itemGrid.Children.Add(textGrid);

                var menuLayout = new StackLayout();
                Grid.SetColumn(menuLayout, 3);
                Grid.SetRow(menuLayout, 0);
                Grid.SetRowSpan(menuLayout, 2);
                // Visibility is a page-wide flag, so the menu column is shown or hidden for all
                // items together.
                menuLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsContextMenuButtonVisible", source: storages));

                var contextMenuButton = new Button();
                contextMenuButton.Text = "\uF142";
                contextMenuButton.FontFamily = (string)GetResource("FontAwesomeLight");
                contextMenuButton.WidthRequest = 50d;
                contextMenuButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                contextMenuButton.CornerRadius = (int)GetResource("ContextMenuButtonCornerRadius");
                contextMenuButton.TextColor = Color.Black;
                contextMenuButton.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                // The button is disabled whenever NotSelected is false, i.e. while the item is in
                // selection.
                contextMenuButton.SetBinding(VisualElement.IsEnabledProperty, "NotSelected");
                // Clicks go to the root page's handler. The button is the sender, and its binding
                // context is the item.
                contextMenuButton.Clicked += new System.EventHandler(root.contextMenuButton_Clicked);
                menuLayout.Children.Add(contextMenuButton);
                itemGrid.Children.Add(menuLayout);

                var separator = new BoxView();
                Grid.SetRow(separator, 2);
                // Starting at column 2 with a span of 2 makes the line run under the text and menu
                // but not under the badge.
                Grid.SetColumn(separator, 2);
                Grid.SetColumnSpan(separator, 2);
                separator.Style = (Style)GetResource("ListItemsSeparatorBoxView");
                itemGrid.Children.Add(separator);

                effectsView.Content = itemGrid;
                return effectsView;
            }

            /// <summary>
            /// Returns the root page's entry if present, else the application's, else null. Callers
            /// cast the result directly, so an absent key leads to null. The (float) and (int)
            /// unboxing casts throw on null, so those keys must exist.
            /// </summary>
            private object GetResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    return value;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
