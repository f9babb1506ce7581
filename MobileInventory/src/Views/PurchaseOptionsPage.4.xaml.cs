using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(FlyoutDisabled), "flyoutDisabled")]
    public partial class PurchaseOptionsPage : ContentPage
    {
    }
}
