using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The named elements the layout (ConfigurationMappingsPage.Layout) makes, and the templates
    /// it names: the picker's header (ConfigurationMappingsPage.HeaderTemplate), the mapping row
    /// (ConfigurationMappingsPage.MappingCell) and the chosen and offered destination fields.
    /// </summary>
    public partial class ConfigurationMappingsPage
    {
        private ConfigurationMappingsPage Mappings;
        private Switch headersSwitch;
        private RadListView destinationFieldsListView;

        private object CreateHeaderTemplate() => CreateMappingHeaderTemplate().CreateContent();

        private object CreateDestinationFieldTemplate() => CreateMappingCell();

        /// <summary>
        /// The row's field, with the source field chosen for it below.
        /// </summary>
        private object LoadDestinationDisplayTemplate()
        {
            var field = new Label { TextColor = Color.Black, Padding = new Thickness(16, 8, 16, 0) };
            field.SetBinding(Label.TextProperty, "Field");
            return new StackLayout { Spacing = 0, Children = { field, DestinationLabel("ConnectedField") } };
        }

        private object LoadDestinationItemTemplate() => DestinationLabel(".");

        /// <summary>
        /// A destination field's name, coloured by whether it is mapped.
        /// </summary>
        private View DestinationLabel(string path)
        {
            var label = new Label { VerticalOptions = LayoutOptions.Center, Padding = new Thickness(16, 8) };
            label.SetBinding(Label.TextProperty, path);
            label.SetBinding(Label.TextColorProperty, new Binding(path, converter: (IValueConverter)FindResource("StringToColorConverter")));
            return label;
        }
    }
}
