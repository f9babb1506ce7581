using MobileInventory.Data;
using MobileInventory.Models;
using MobileInventory.Services;
using MobileInventory.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using MobileInventory.Interfaces;

namespace MobileInventory.Views
{
    [QueryProperty(nameof(FlyoutDisabled), "flyoutDisabled")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOptionsPage : ContentPage
    {

    }
}
