using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Scan button of a custom field built in code; ListIndex ties it to the entry it fills.
    /// </summary>
    public class MySfButton : SfButton
    {
        // The MySfButtons list of the page that is open (the page that opens sets the others to null).
        private readonly List<MySfButton> pageButtons = Views.ListAddPage.MySfButtons ?? Views.ItemAddPage.MySfButtons ?? Views.ListItemAddPage.MySfButtons;

        public MySfButton()
        {
            pageButtons?.Add(this);
        }

        /// <summary>
        /// Once bound, a button replaces one made before it for the same field.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            pageButtons?.RemoveAll(b => b != this && b.ListIndex == ListIndex);
        }

        public static readonly BindableProperty ListIndexProperty = BindableProperty.Create(nameof(ListIndex), typeof(int), typeof(MySfButton), 0);

        public int ListIndex
        {
            get => (int)GetValue(ListIndexProperty);
            set => SetValue(ListIndexProperty, value);
        }
    }
}
