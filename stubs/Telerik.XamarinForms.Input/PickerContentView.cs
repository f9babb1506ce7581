// Stand-in for Telerik.XamarinForms.Input's picker views, which the app only styles.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class PickerContentView : ContentView { }

    public class PickerPopupContentView : ContentView { }
}
