/*
 * Gives true for any ImageSource instance and false for null or any other type. Converting back is
 * refused.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileInventory.Helpers
{
    /// <summary>
    /// True when there is an image to show.
    /// </summary>
    public class ImageSourceToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
