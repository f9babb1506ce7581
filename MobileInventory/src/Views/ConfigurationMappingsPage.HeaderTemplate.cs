/*
 * Builds a data template for the mapping header: each use creates a centered, large-font label
 * whose text comes from the translation extension's "Mapping" entry.
 */
using MobileInventory.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    public partial class ConfigurationMappingsPage : ContentPage
    {
        private DataTemplate CreateMappingHeaderTemplate()
        {
            // The factory runs each time the template is instantiated, so every header gets a
            // fresh Label.
            return new DataTemplate( () =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize( NamedSize.Large, typeof( Label ) )
                };

                var translate = new TranslateExtension { Text = "Mapping" };
                // The markup extension is invoked from code with a null service provider, and its
                // result is cast to string.
                label.Text = ( string )( ( IMarkupExtension )translate ).ProvideValue( null );

                return label;
            } );
        }
    }
}
