using System;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Date picker that may hold no date: NullableDate is null until a date is picked, and the
    /// Placeholder stands for it meanwhile. ListIndex ties a custom field's picker to its field.
    /// </summary>
    public class CustomNullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CustomNullableDatePicker), null, BindingMode.TwoWay, propertyChanged: OnNullableDateChanged);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomNullableDatePicker));
        public static readonly BindableProperty ListIndexProperty = BindableProperty.Create(nameof(ListIndex), typeof(int), typeof(CustomNullableDatePicker), 0);

        public CustomNullableDatePicker()
        {
            DateSelected += (sender, e) => NullableDate = e.NewDate;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public int ListIndex
        {
            get => (int)GetValue(ListIndexProperty);
            set => SetValue(ListIndexProperty, value);
        }

        private static void OnNullableDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is DateTime date)
                ((CustomNullableDatePicker)bindable).Date = date;
        }
    }
}
