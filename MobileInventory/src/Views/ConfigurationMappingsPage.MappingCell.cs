/*
 * Builds in code the template cell for each row of the mapping list, and looks up styles,
 * templates and converters by key, first in the page's resources and then in the application's.
 * Each row is a two-column grid. The left cell holds either a destination picker or a tappable
 * field summary, chosen by the page-level IsExcelExport flag. The right cell holds a glyph label,
 * and a separator runs along the bottom row. Item properties bind against the row's own data,
 * while flags and commands bind through Mappings as the source.
 */
using Syncfusion.XForms.Buttons;
using MobileInventory.Services;
using MobileInventory.Models;
using Telerik.XamarinForms.DataControls.ListView;
using MobileInventory.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Plugin.InAppBilling;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using Syncfusion.SfImageEditor.XForms;
using System.Net.Http;
using System.Net.Http.Headers;
using MySqlConnector;


namespace MobileInventory.Views
{
    public partial class ConfigurationMappingsPage : ContentPage
	{
        private ListViewTemplateCell CreateMappingCell()
        {
            var cellGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The picker's options and selection both come from the row item: ItemsSource binds
            // two-way to DestinationOptions and SelectedItem binds to ConnectedField.
            var destinationPicker = new RadListPicker
            {
                BorderThickness = new Thickness(0),
                DisplayTemplate = new ControlTemplate(LoadDestinationDisplayTemplate),
                SelectorSettings = new PickerPopupSelectorSettings
                {
                    HeaderTemplate = (ControlTemplate)FindResource("headerTemplate"),
                    PopupViewStyle = (Style)FindResource("popupViewStyle")
                },
                ItemTemplate = new DataTemplate(LoadDestinationItemTemplate)
            };
            destinationPicker.SetValue(PickerContentView.BackgroundColorProperty, Color.White);
            Grid.SetColumn(destinationPicker, 0);
            Grid.SetRow(destinationPicker, 0);
            destinationPicker.SetBinding(RadListPicker.ItemsSourceProperty, new Binding("DestinationOptions", BindingMode.TwoWay));
            destinationPicker.SetBinding(RadListPicker.SelectedItemProperty, new Binding("ConnectedField"));
            // fieldGrid sits in the same cell and binds this same flag with no converter, so which
            // of the two shows depends on what the resource-keyed converter returns.
            destinationPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsExcelExport",
                converter: (IValueConverter)FindResource("BoolToOpositeBoolConverter"), source: Mappings));
            cellGrid.Children.Add(destinationPicker);

            // The top padding and the two inner rows stack the field name above its connected
            // field inside the first cell.
            var fieldGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(16, 8, 16, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(fieldGrid, 0);
            Grid.SetRow(fieldGrid, 0);
            fieldGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsExcelExport", source: Mappings));

            var editTap = new TapGestureRecognizer();
            // The command is read from the page's binding context through Mappings. The "."
            // binding passes the whole row item as the parameter, so the command gets the mapping
            // that was tapped.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditExportMappingCommand", source: Mappings));
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            fieldGrid.GestureRecognizers.Add(editTap);

            var fieldLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black
            };
            Grid.SetRow(fieldLabel, 0);
            fieldLabel.SetBinding(Label.TextProperty, new Binding("Field"));
            fieldGrid.Children.Add(fieldLabel);

            var connectedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 24, 0)
            };
            Grid.SetRow(connectedLabel, 1);
            connectedLabel.SetBinding(Label.TextProperty, new Binding("ConnectedField"));
            // The text colour is derived from the same ConnectedField string through the
            // resource-keyed converter, so the colour follows the value.
            connectedLabel.SetBinding(Label.TextColorProperty, new Binding("ConnectedField",
                converter: (IValueConverter)FindResource("StringToColorConverter")));
            fieldGrid.Children.Add(connectedLabel);

            cellGrid.Children.Add(fieldGrid);

            // Column 1 with a two-row span centres the glyph vertically across the whole row.
            var handleLabel = new Label
            {
                Text = "\uF0C9",
                FontFamily = FindResource("FontAwesomeLight") as string,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 16, 0)
            };
            Grid.SetColumn(handleLabel, 1);
            Grid.SetRow(handleLabel, 0);
            Grid.SetRowSpan(handleLabel, 2);
            cellGrid.Children.Add(handleLabel);

            // The negative horizontal margins of 16 push the separator 16 units past each edge of
            // the grid. Spanning both columns in row 1 lets it run under the picker or field area
            // and the glyph.
            var separator = new BoxView
            {
                Style = (Style)FindResource("OptionSeparatorBoxView"),
                Margin = new Thickness(-16, 8, -16, 0)
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 2);
            cellGrid.Children.Add(separator);

            // A new grid is built on each call, so no view is shared between cells.
            return new ListViewTemplateCell { View = cellGrid };
        }

        /// <summary>
        /// Returns null when neither dictionary has the key. Callers that cast with parentheses
        /// then get null, but a value of the wrong type throws InvalidCastException. The "as
        /// string" cast instead yields null for both a missing key and a wrong type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
