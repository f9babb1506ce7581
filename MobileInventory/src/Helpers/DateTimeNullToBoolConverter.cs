using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileInventory.Helpers
{
    /// <summary>
    /// True when a date is set, so a picker's caption shows only above a chosen date.
    /// </summary>
    public class DateTimeNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
