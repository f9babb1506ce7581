/*
 * Modal page that builds its view model from the chosen provider and configuration type, closes
 * itself by popping the modal stack, and on iOS resets the status bar colour each time it appears.
 */
using MobileInventory.ViewModels;
using MobileInventory.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.Services;


namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationProviderSelectPage : ContentPage
    {
        public ConfigurationProviderSelectPage(ImportExportConfigurationProviderDisplay selectedProvider, ImportExportConfigurationType configurationType)
        {
            // The binding context is set before InitializeComponent, so bindings created while the
            // XAML loads already see the view model.
            BindingContext = new ConfigurationProviderSelectViewModel(selectedProvider, configurationType);
            InitializeComponent ();
        }

        async void CloseProvidersSelectButton_Clicked(object sender, EventArgs e)
        {
            // Pops only when a modal page is present, so the close button does nothing otherwise.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            
            #region iOS ONLY - To Correct StatusBar Colour on Modal Page
            if (Device.RuntimePlatform == "iOS")
            {
                // Waits 100 ms after appearing before applying the app's PrimaryColor resource to
                // the status bar.
                await Task.Delay(100);
                DependencyService.Get<ISystemColorChanger>().ChangeStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            }
            #endregion
        }
    }
}
