// Stand-in for Telerik.XamarinForms.Input.RadListPicker: a picker of one item from its items source, which the device
// picks by the item's text.
using System.Collections;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class PickerPopupSelectorSettings
    {
        public ControlTemplate HeaderTemplate { get; set; }
        public Style PopupViewStyle { get; set; }
    }

    /// <summary>
    /// The stub opens no popup; SelectorSettings and the templates are only stored, not shown,
    /// unlike Telerik's picker.
    /// </summary>
    public class RadListPicker : PickerContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListPicker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadListPicker), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public ControlTemplate DisplayTemplate { get; set; }
        public PickerPopupSelectorSettings SelectorSettings { get; set; }
        public Thickness BorderThickness { get; set; }
    }
}
