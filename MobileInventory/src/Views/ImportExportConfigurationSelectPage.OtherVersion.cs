/*
 * Lists import/export configurations in a collection view and filters them by name as the user
 * types. Each keystroke records a timestamp and starts a one-second timer; once a full second
 * passes, the page title picks a LoadType and the configurations are fetched and filtered. A
 * button opens the entry-and-edit page.
 */
using MobileInventory.Data.Access;
using MobileInventory.Models;
using MobileInventory.ViewModels.SystemData.ImportExportConfig;
using MobileInventory.Views.SystemAdmin;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportExportConfigurationSelectPage : ContentPage
    {
        public ImportExportConfigurationSelectPage(bool isFromProductCategory = false)
        {
            // The view model is assigned before InitializeComponent so the XAML bindings resolve
            // against it as the page is built.
            BindingContext = new ImportExportConfigurationSelectVM();
            InitializeComponent();

            // The title is read back later to choose the load type, so this value makes searches
            // use LoadType.ImportExport.
            if (!isFromProductCategory)
                IEConfSelect.Title = "Import/Export Configuration";
        }

        DateTime SearchStartTime;

        private void searchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke moves this mark forward, which keeps a running timer repeating until
            // typing pauses.
            SearchStartTime = DateTime.Now;

            Device.StartTimer(new TimeSpan(0, 0, 0, 1, 0), () =>
            {
                TimeSpan end = DateTime.Now - SearchStartTime;
                // Seconds is the whole-second part: 0.9 s elapsed gives 0 and the timer repeats,
                // while 1.2 s gives 1, so the search runs and the timer stops.
                if (end.Seconds > 0)
                {
                    searchProductCategoryAction();
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }

        private void searchProductCategoryAction()
        {
            // Only exact title matches take these branches.
            if (IEConfSelect.Title == "Import Configuration")
            {
                LoadType loadType = LoadType.CategoryForProduct;

                MakeConfigurationListCV(loadType);
            }
            else if (IEConfSelect.Title == "Export Configuration")
            {
                LoadType loadType = LoadType.ProductForCategory;

                MakeConfigurationListCV(loadType);
            }
            else // Default
            {
                LoadType loadType = LoadType.ImportExport;

                MakeConfigurationListCV(loadType);
            }
        }

        GetIEConfigRespModel getIEConfigResp = null;
        private async void MakeConfigurationListCV(LoadType loadType)
        {
            if (loadType == LoadType.CategoryForProduct || loadType == LoadType.ProductForCategory)
            {
                getIEConfigResp = await new ImportExportConfigurationDataAccess().GetConfigurations(loadType);
            }
            else
            {
                getIEConfigResp = await new ImportExportConfigurationDataAccess().GetConfigurations(loadType);
            }

            // A null response leaves the current list as it is with no message.
            if (getIEConfigResp != null)
            {
                if (getIEConfigResp.Status == ResponseStatus.Success)
                {
                    var configList = getIEConfigResp.DataList;

                    // string.Contains is case-sensitive, so "box" does not match "Box".
                    if (!string.IsNullOrEmpty(searchEntry.Text))
                    {
                        configList = getIEConfigResp.DataList.Where(x => x.Name.Contains(searchEntry.Text)).ToList();
                    }

                    importExportConfigurationsCollectionView.ItemsSource = configList;
                }

                else
                {
                    await DisplayAlert("Error", getIEConfigResp.Message, "Close");
                }
            }
        }

        private async void AddIEConfiguration_Clicked(object sender, EventArgs e)
        {
            // The page is titled before it is pushed, so the title shows as soon as it appears.
            var navpage = new ImportExportConfigurationEntryAndEditPage(0);
            navpage.Title = "Add New Import/Export Configuration";
            await Navigation.PushAsync(navpage);
        }
    }
}
