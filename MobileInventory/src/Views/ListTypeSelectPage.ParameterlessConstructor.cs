/*
 * Creates a Xamarin.Forms page whose layout comes from XAML compiled at build time and loaded when
 * constructed.
 */
using MobileInventory.Model;
using MobileInventory.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListTypeSelectPage : ContentPage
	{
        public ListTypeSelectPage ()
		{
			// Builds the XAML-defined elements, so anything else added to the constructor must run
			// after this call.
			InitializeComponent ();
        }
	}
}
