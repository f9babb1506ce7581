using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileInventory.Helpers
{
    /// <summary>
    /// Turns true into false and false into true, both ways.
    /// </summary>
    public class BoolToOpositeBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
