// Stand-in for Telerik.XamarinForms.DataControls.RadListView: a plain view holding its items and template.
using System.Collections;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public enum SelectionMode { None, Single, Multiple }
}

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// This stub keeps ItemsSource and ItemTemplate but builds no rows from them, unlike Telerik's
    /// RadListView, which shows one per item.
    /// </summary>
    public class RadListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView));
        public static readonly BindableProperty IsItemsReorderEnabledProperty = BindableProperty.Create(nameof(IsItemsReorderEnabled), typeof(bool), typeof(RadListView), false);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListView.SelectionMode), typeof(RadListView), ListView.SelectionMode.Single);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool IsItemsReorderEnabled { get => (bool)GetValue(IsItemsReorderEnabledProperty); set => SetValue(IsItemsReorderEnabledProperty, value); }
        public ListView.SelectionMode SelectionMode { get => (ListView.SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>A list row whose content is a view.</summary>
    public class ListViewTemplateCell : ViewCell { }
}
