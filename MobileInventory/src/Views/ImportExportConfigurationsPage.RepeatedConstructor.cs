/*
 * Builds the page's compiled XAML, then creates one view model that serves as both the page's
 * binding context and its private field.
 */
using MobileInventory.Helpers;
using MobileInventory.Helpers.ListDataTemplateSelectors;
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportConfigurationsPage : ContentPage
    {
        private readonly ImportExportConfigurationsViewModel ImportExportConfigurationsViewModel;

        public ImportExportConfigurationsPage()
        {
            InitializeComponent();
            // The chained assignment makes the field and the binding context the same instance, so
            // code using the field acts on the data the XAML bindings show.
            BindingContext = ImportExportConfigurationsViewModel = new ImportExportConfigurationsViewModel();
        }
    }
}
