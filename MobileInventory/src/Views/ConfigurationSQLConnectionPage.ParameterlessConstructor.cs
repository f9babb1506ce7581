/*
 * Creates the page without arguments, building its XAML-defined layout at construction.
 */
using MobileInventory.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigurationSQLConnectionPage : ContentPage
	{
		public ConfigurationSQLConnectionPage ()
		{
			// Named XAML controls stay null until this call completes.
			InitializeComponent();
		}
	}
}
