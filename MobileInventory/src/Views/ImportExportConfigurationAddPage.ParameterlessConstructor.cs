/*
 * Lets the page be created with no arguments, loading only its declared layout.
 */
using MobileInventory.Services;

using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class ImportExportConfigurationAddPage : ContentPage
    {
        public ImportExportConfigurationAddPage()
        {
            InitializeComponent();
        }
    }
}
