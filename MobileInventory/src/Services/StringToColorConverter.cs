using System;
using System.Globalization;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Colours a mapping's connected field: gray while it is unmapped (empty or the "Unmapped"
    /// text), black once it is mapped.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return string.IsNullOrEmpty(text) || text == AppResources.ConnectFields_Unmapped ? Color.Gray : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
