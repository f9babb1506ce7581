using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileInventory.Helpers
{
    /// <summary>
    /// True when the text has something in it, so empty fields stay hidden.
    /// </summary>
    public class StringEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
