using MobileInventory.Helpers;
using Plugin.InAppBilling;
using Telerik.XamarinForms.InputControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [QueryProperty(nameof(FlyoutDisabled), nameof(flyoutDisabled))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOptionsPage : ContentPage
    {
    }
}
