using System.Collections.Generic;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Entry of a custom field built in code; ListIndex ties it to its label and scan button.
    /// </summary>
    public class MyEntry : Entry
    {
        // The MyEntries list of the page that is open (the page that opens sets the others to null).
        private readonly List<MyEntry> pageEntries = Views.ListAddPage.MyEntries ?? Views.ItemAddPage.MyEntries ?? Views.ListItemAddPage.MyEntries;

        public MyEntry()
        {
            pageEntries?.Add(this);
        }

        /// <summary>
        /// Once bound, an entry replaces one made before it for the same field, as when the page
        /// builds its fields again.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            pageEntries?.RemoveAll(e => e != this && e.ListIndex == ListIndex);
        }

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
