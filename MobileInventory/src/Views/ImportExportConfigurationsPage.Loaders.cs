/*
 * Builds, in code, the row shown for each import/export configuration: an SfEffectsView that turns
 * a long press into selection and wraps a five-column grid with a hidden id, an icon badge, the
 * name and note, the type and default marks, a menu button and a separator. Values that differ per
 * row bind to the row's item. Every command, and the menu's visibility, bind through root (the
 * page) to paths under its BindingContext. Set root before calling LoadDataTemplate, because the
 * menu button's Clicked handler is taken from it.
 */
using MobileInventory.Helpers.Controls;
using MobileInventory.Services;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The named elements the layout (ImportExportConfigurationsPage.Layout) makes, and the row
    /// template it names (ConfigurationItemTemplateLoader): badge, name and note, type and default
    /// marks, context menu button.
    /// </summary>
    public partial class ImportExportConfigurationsPage
    {
        private ImportExportConfigurationsPage ImportExportConfigurations;
        private Grid mainGrid;
        private Grid navigationGrid;
        private Frame searchFrame;
        private CustomEntry searchEntry;
        private CollectionView importExportConfigurationsCollectionView;
        private FloatingActionButton addImportExportConfigurationFab;

        private sealed class ConfigurationItemTemplateLoader
        {
            internal ImportExportConfigurationsPage root;
            internal object[] parentValues;

            /// <summary>
            /// Each call builds a new, separate tree, so no view is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var page = root;
                var effectsView = new SfEffectsView { Padding = new Thickness(16, 16, 16, 0), CornerRadius = 0, LongPressEffects = SfEffects.Selection };
                effectsView.SetBinding(SfEffectsView.IsSelectedProperty, "IsSelected");
                // The source is the page, so the command is looked up on the page's view model,
                // not on the row's item. The "." parameter passes the item itself to the command.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.CollectionViewLongPressCommand", source: page));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, ".");
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.CollectionViewTapCommand", source: page));
                effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, ".");

                var grid = new Grid();
                // The columns are the hidden id, the badge, the text (which takes whatever width
                // is left), the marks and the menu. The rows are a fixed 40 for the badge, the
                // remaining height, and the separator's own height.
                foreach (var width in new[] { GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto })
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var idLabel = new Label { IsVisible = false };
                idLabel.SetBinding(Label.TextProperty, "ConfigurationId");
                grid.Children.Add(idLabel, 0, 0);

                // The resource is unboxed with a float cast, so it must be stored as a float. A
                // double stored there would throw InvalidCastException.
                var badge = new Frame { Padding = new Thickness(1, 0, 0, 0), CornerRadius = (float)Application.Current.Resources["ListBadgeCornerRadius"], HasShadow = false, WidthRequest = 40 };
                badge.SetBinding(VisualElement.BackgroundColorProperty, "IconBackgroundColor");
                var badgeTap = new TapGestureRecognizer();
                badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BadgeTapCommand", source: page));
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                badge.GestureRecognizers.Add(badgeTap);
                var badgeContent = new Grid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                var badgeIcon = new Image { Aspect = Aspect.AspectFill };
                badgeIcon.SetBinding(Image.SourceProperty, "BadgeIcon");
                badgeIcon.SetBinding(VisualElement.IsVisibleProperty, "NotSelected");
                // The check and the icon share one cell and are shown by two separate flags of the
                // item, IsSelected and NotSelected. Exactly one of them shows only while the item
                // keeps those flags opposite.
                var check = new Label { Text = "\uF00C", FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], TextColor = Color.FromHex("#1E88E5") };
                check.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                badgeContent.Children.Add(badgeIcon);
                badgeContent.Children.Add(check);
                badge.Content = badgeContent;
                grid.Children.Add(badge, 1, 0);

                var texts = new Grid { Padding = new Thickness(16, 0), RowSpacing = 0, VerticalOptions = LayoutOptions.Center };
                var nameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                var noteLabel = new Label();
                noteLabel.SetBinding(Label.TextProperty, "Note");
                noteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Note", converter: (IValueConverter)Application.Current.Resources["StringEmptyToBoolConverter"]));
                texts.Children.Add(nameLabel, 0, 0);
                texts.Children.Add(noteLabel, 0, 1);
                grid.Children.Add(texts, 2, 0);
                // Spanning rows 0 and 1 gives the name and note the badge's 40 plus the star row.
                Grid.SetRowSpan(texts, 2);

                var marks = new StackLayout { VerticalOptions = LayoutOptions.Center };
                var typeIcon = new Label { FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"] };
                typeIcon.SetBinding(Label.TextProperty, "TypeIcon");
                var defaultIcon = new Label { FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"], Text = "\uF058" };
                defaultIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDefault");
                marks.Children.Add(typeIcon);
                marks.Children.Add(defaultIcon);
                grid.Children.Add(marks, 3, 0);

                var menu = new StackLayout();
                // This binds through the page, so the menu is shown or hidden for every row at
                // once. The button inside is disabled on a selected row through the item's
                // NotSelected.
                menu.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsContextMenuButtonVisible", source: page));
                // As with the badge radius, the resource must be a boxed int, or the cast throws.
                var menuButton = new Button { Text = "\uF142", FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], CornerRadius = (int)Application.Current.Resources["ContextMenuButtonCornerRadius"], TextColor = Color.Black, WidthRequest = 50 };
                menuButton.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                menuButton.SetBinding(VisualElement.IsEnabledProperty, "NotSelected");
                // Each built row subscribes the page's one handler to its own button.
                menuButton.Clicked += page.contextMenuButton_Clicked;
                menu.Children.Add(menuButton);
                grid.Children.Add(menu, 4, 0);
                Grid.SetRowSpan(menu, 2);

                var separator = new BoxView { Style = (Style)Application.Current.Resources["ListItemsSeparatorBoxView"] };
                // The separator sits in the last row and spans columns 2 to 4, so it starts under
                // the text and leaves the badge column without a line.
                grid.Children.Add(separator, 2, 2);
                Grid.SetColumnSpan(separator, 3);

                effectsView.Content = grid;
                return effectsView;
            }
        }
    }
}
