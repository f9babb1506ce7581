#pragma warning disable 1591

using System.Collections.Generic;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileInventory.Views {
    
    
    public partial class ListsPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class ListCardTemplateLoader {
            
            /// <summary>
            /// Builds one list card. root and parentValues must be set first, because every
            /// resource and the "Lists" element are looked up through them.
            /// </summary>
            internal object LoadDataTemplate() {
                var effectsView = new SfEffectsView();
                // Each card gets its own name scope, so names inside one card cannot clash with
                // other cards or with the page.
                NameScope.SetNameScope(effectsView, new NameScope());
                effectsView.Style = (Style)FindResource("EffectViewInCollection");
                effectsView.SetBinding(SfEffectsView.IsSelectedProperty, new Binding("IsSelected") { FallbackValue = new Binding("IsSelection") });
                effectsView.SetBinding(SfEffectsView.TouchDownEffectsProperty, new Binding("TouchDownEffect"));

                // The card's BindingContext is the list item, so the commands are read from the
                // BindingContext of the element named "Lists". The "." parameters pass the item
                // itself.
                object lists = root.FindByName("Lists");
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: lists));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: lists));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Row 0 is 40 high and the badge is 40 wide, so the badge is a 40 x 40 square. The
                // Auto row 2 holds only the separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var idLabel = new Label();
                Grid.SetColumn(idLabel, 0);
                idLabel.SetBinding(Label.TextProperty, new Binding("ListId"));
                idLabel.IsVisible = false;
                grid.Children.Add(idLabel);

                var badgeFrame = new Frame();
                Grid.SetColumn(badgeFrame, 1);
                Grid.SetRow(badgeFrame, 0);
                badgeFrame.WidthRequest = 40d;
                badgeFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackgroundColor"));
                // The cast throws if the resource is not a float, for example if it is a double.
                badgeFrame.CornerRadius = (float)FindResource("ListBadgeCornerRadius");
                badgeFrame.HasShadow = false;
                badgeFrame.Padding = new Thickness(1d, 0d, 0d, 0d);

                var badgeTap = new TapGestureRecognizer();
                badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: lists));
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                badgeFrame.GestureRecognizers.Add(badgeTap);

                var badgeGrid = new Grid();
                badgeGrid.HorizontalOptions = LayoutOptions.Center;
                badgeGrid.VerticalOptions = LayoutOptions.Center;

                var itemCountLabel = new MobileInventory.Services.CustomLabelFixedFont();
                itemCountLabel.SetBinding(Label.TextProperty, new Binding("ItemCount"));
                itemCountLabel.FontSize = 16d;
                // The count and the check share one cell. Exactly one shows only while NotSelected
                // stays the opposite of IsSelected.
                itemCountLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotSelected"));
                badgeGrid.Children.Add(itemCountLabel);

                var checkLabel = new Label();
                checkLabel.Text = "\uF00C";
                checkLabel.FontFamily = (string)FindResource("FontAwesomeLight");
                checkLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                // Equals #1E88E5: 0x1E = 30, 0x88 = 136, 0xE5 = 229.
                checkLabel.TextColor = Color.FromRgb(30, 136, 229);
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                badgeGrid.Children.Add(checkLabel);

                badgeFrame.Content = badgeGrid;
                grid.Children.Add(badgeFrame);

                var titleStack = new StackLayout();
                Grid.SetColumn(titleStack, 2);
                Grid.SetRow(titleStack, 0);
                // Spans rows 0 and 1, so the title and field text can use the Star row below the
                // 40-high badge row.
                Grid.SetRowSpan(titleStack, 2);
                titleStack.Padding = new Thickness(16d, 0d, 0d, 0d);
                titleStack.Spacing = 0d;

                var titleLabel = new Label();
                Grid.SetRow(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.FontAttributes = FontAttributes.Bold;
                titleLabel.FontSize = 16d;
                titleStack.Children.Add(titleLabel);

                var fieldsLabel = new Label();
                fieldsLabel.SetBinding(Label.TextProperty, new Binding("ListFields"));
                fieldsLabel.VerticalTextAlignment = TextAlignment.Center;
                titleStack.Children.Add(fieldsLabel);

                grid.Children.Add(titleStack);

                var statusStack = new StackLayout();
                Grid.SetColumn(statusStack, 3);
                Grid.SetRow(statusStack, 0);
                Grid.SetRowSpan(statusStack, 2);
                statusStack.VerticalOptions = LayoutOptions.Center;
                // Horizontal, so the deleted, exported and list icons sit side by side. Hidden
                // ones take no space.
                statusStack.Orientation = StackOrientation.Horizontal;

                var deletedLabel = new Label();
                deletedLabel.Text = "\uF2ED";
                deletedLabel.FontFamily = (string)FindResource("FontAwesomeLight");
                deletedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDeleted"));
                deletedLabel.VerticalOptions = LayoutOptions.Center;
                deletedLabel.TextColor = Color.Red;
                statusStack.Children.Add(deletedLabel);

                var exportedLabel = new Label();
                exportedLabel.Text = "\uF56E";
                exportedLabel.FontFamily = (string)FindResource("FontAwesomeLight");
                exportedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExported"));
                exportedLabel.VerticalOptions = LayoutOptions.Center;
                statusStack.Children.Add(exportedLabel);

                var iconLabel = new Label();
                iconLabel.SetBinding(Label.TextProperty, new Binding("ListIcon"));
                iconLabel.FontFamily = (string)FindResource("FontAwesomeLight");
                iconLabel.VerticalOptions = LayoutOptions.Center;
                statusStack.Children.Add(iconLabel);

                grid.Children.Add(statusStack);

                var menuStack = new StackLayout();
                Grid.SetColumn(menuStack, 4);
                Grid.SetRow(menuStack, 0);
                Grid.SetRowSpan(menuStack, 2);
                menuStack.VerticalOptions = LayoutOptions.Center;

                var contextMenuButton = new Button();
                contextMenuButton.Text = "\uF142";
                contextMenuButton.FontFamily = (string)FindResource("FontAwesomeLight");
                contextMenuButton.WidthRequest = 50d;
                contextMenuButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                contextMenuButton.CornerRadius = (int)FindResource("ContextMenuButtonCornerRadius");
                contextMenuButton.TextColor = Color.Black;
                contextMenuButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
                // Disabled while the card is selected, so the menu cannot be opened during
                // selection.
                contextMenuButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("NotSelected"));
                // Subscribed once for each card built. The handler lives on root.
                contextMenuButton.Clicked += root.contextMenuButton_Clicked;
                menuStack.Children.Add(contextMenuButton);

                grid.Children.Add(menuStack);

                var separator = new BoxView();
                Grid.SetRow(separator, 2);
                Grid.SetColumn(separator, 2);
                // Columns 2 to 4 in row 2: the separator starts under the text and leaves the
                // badge column open.
                Grid.SetColumnSpan(separator, 3);
                separator.Style = (Style)FindResource("ListItemsSeparatorBoxView");
                grid.Children.Add(separator);

                effectsView.Content = grid;
                return effectsView;
            }

            /// <summary>
            /// Searches parentValues in order and returns the first match, so earlier entries
            /// override later ones with the same key. Only VisualElement and Application entries
            /// have dictionaries; any other entry, including null, is skipped. A null parentValues
            /// array throws before any lookup.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    ResourceDictionary resources = (parent as VisualElement)?.Resources ?? (parent as Application)?.Resources;
                    if (resources != null && resources.TryGetValue(key, out object value))
                        return value;
                }
                // Used only when no parent holds the key. If the key is absent here too, the
                // lookup ends in KeyNotFoundException instead of returning null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
#pragma warning restore 1591
