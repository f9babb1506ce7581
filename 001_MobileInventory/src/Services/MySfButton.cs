using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Scan button of a custom field built in code; ListIndex ties it to the entry it fills.
    /// </summary>
    public class MySfButton : SfButton
    {
        public static readonly BindableProperty ListIndexProperty = BindableProperty.Create(nameof(ListIndex), typeof(int), typeof(MySfButton), 0);

        public int ListIndex
        {
            get => (int)GetValue(ListIndexProperty);
            set => SetValue(ListIndexProperty, value);
        }
    }
}
