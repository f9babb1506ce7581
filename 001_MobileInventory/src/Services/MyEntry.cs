using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Entry of a custom field built in code; ListIndex ties it to its label and scan button.
    /// </summary>
    public class MyEntry : Entry
    {
        public static readonly BindableProperty ListIndexProperty = BindableProperty.Create(nameof(ListIndex), typeof(int), typeof(MyEntry), 0);

        public int ListIndex
        {
            get => (int)GetValue(ListIndexProperty);
            set => SetValue(ListIndexProperty, value);
        }

        public void SetFocusMyEntry()
        {
            Focus();
        }
    }
}
