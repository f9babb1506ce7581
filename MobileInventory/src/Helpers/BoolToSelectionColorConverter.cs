/*
 * Maps a bool to a colour for bindings: true gives #EEEEEE and false gives Color.Default, while
 * ConvertBack returns true only for that exact colour.
 */
using System;
using Xamarin.Forms;

namespace MobileInventory.Helpers
{
    public class BoolToSelectionColorConverter : IValueConverter
    {
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws here on the unboxing cast.
            if ((bool)value)
            {
                return Color.FromHex("#EEEEEE");
            }
            else
            {
                return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Color)value == Color.FromHex("#EEEEEE"))
                return true;
            else
                return false;
        }
        #endregion
    }
}
