/*
 * Builds the view for one expandable shell menu entry: a header row holding an icon, a translated
 * title and a bound expand glyph, stacked above an Expander. A transparent button over the header
 * routes taps to `root.ExpandButton_Clicked`. The expand glyph and the Expander's open state both
 * bind to the `BindingContext` of the element named "DataSetsMenuItem" on `root`. The expanded
 * content is built later by a `DataSetsContentLoader`, which receives `root` and an extended
 * parent chain. The `root` and `parentValues` fields must be set before `LoadDataTemplate` runs.
 */
using System;
using MobileInventory.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        private sealed partial class DataSetsMenuItemLoader
        {
            internal object LoadDataTemplate()
            {
                // The three columns are a fixed 40-unit icon slot, a star-sized title that takes
                // the leftover width, and an auto-sized slot for the expand glyph.
                var headerRow = new Grid
                {
                    Padding = new Thickness(16),
                    ColumnSpacing = 24
                };
                headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The colour depends on the platform: slate gray on Android, black on iOS, and the
                // default colour on any other platform.
                var iconLabel = new Label
                {
                    Text = "\uf39b",
                    TextColor = Device.RuntimePlatform == Device.Android
                        ? Color.SlateGray
                        : Device.RuntimePlatform == Device.iOS ? Color.Black : Color.Default,
                    FontSize = 24,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
                headerRow.Children.Add(iconLabel);

                // The translation is read once, when this template is loaded, and assigned as
                // plain text with a null service provider.
                var titleLabel = new Label
                {
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "DataSets" }).ProvideValue(null),
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(titleLabel, 1);
                headerRow.Children.Add(titleLabel);

                // Both bindings below use this element as their source, so they read its
                // `BindingContext` instead of the template's own context.
                var menuItem = root.FindByName("DataSetsMenuItem");

                var expandIconLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(expandIconLabel, 2);
                expandIconLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.ExpandIcon", source: menuItem));
                expandIconLabel.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
                headerRow.Children.Add(expandIconLabel);

                // Both children sit in the same cell of this grid, so the transparent button
                // covers the whole header row and receives its taps.
                var header = new Grid();
                header.Children.Add(headerRow);

                var expandButton = new Button
                {
                    BackgroundColor = Color.Transparent
                };
                expandButton.Clicked += root.ExpandButton_Clicked;
                header.Children.Add(expandButton);

                // Animation lengths of 1 make expanding and collapsing look instant.
                var dataSetsExpander = new Expander
                {
                    CollapseAnimationLength = 1,
                    ExpandAnimationLength = 1
                };
                dataSetsExpander.SetBinding(Expander.IsExpandedProperty, new Binding("BindingContext.IsExpanded", source: menuItem));

                var layout = new StackLayout();
                // Each loaded layout gets its own name scope, so every instance can register
                // "dataSetsExpander" under the same name. `StyleId` is set only when it is still
                // null.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                ((INameScope)nameScope).RegisterName("dataSetsExpander", dataSetsExpander);
                if (dataSetsExpander.StyleId == null)
                    dataSetsExpander.StyleId = "dataSetsExpander";

                var contentLoader = new DataSetsContentLoader { root = root };
                var contentTemplate = new DataTemplate(contentLoader.LoadDataTemplate);
                // The new array is three slots longer than `parentValues`, and the old entries are
                // shifted up by three. For example, with 2 existing entries the result has 5
                // slots: template, expander, layout, then the originals at indexes 3 and 4.
                var contentParents = new object[parentValues.Length + 3];
                Array.Copy(parentValues, 0, contentParents, 3, parentValues.Length);
                contentParents[0] = contentTemplate;
                contentParents[1] = dataSetsExpander;
                contentParents[2] = layout;
                contentLoader.parentValues = contentParents;
                // The template calls `contentLoader.LoadDataTemplate` only when the Expander needs
                // its content.
                dataSetsExpander.ContentTemplate = contentTemplate;

                layout.Children.Add(header);
                layout.Children.Add(dataSetsExpander);
                return layout;
            }
        }
    }
}
