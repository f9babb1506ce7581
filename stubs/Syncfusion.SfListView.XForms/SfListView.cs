// Stand-in for Syncfusion.ListView.XForms.SfListView: a view holding its items and templates, with the drag-and-drop
// settings the XAML gives it.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height, DynamicHeight }

    [Flags]
    public enum DragStartMode { None = 0, OnHold = 1, OnDragIndicator = 2 }

    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public class DragDropController
    {
        public bool UpdateSource { get; set; }
    }

    /// <summary>
    /// No items are drawn here: ItemTemplate and DragItemTemplate are held but never applied, and
    /// the drag settings do nothing, unlike SfListView.
    /// </summary>
    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate DragItemTemplate { get; set; }
        public DragDropController DragDropController { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public DragStartMode DragStartMode { get; set; }
        public SelectionMode SelectionMode { get; set; }
    }

    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }
}

namespace Syncfusion.SfListView.XForms
{
    internal static class NamespaceMarker { }
}
