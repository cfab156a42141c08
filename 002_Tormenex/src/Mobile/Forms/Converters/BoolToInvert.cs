using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    /// <summary>
    /// Inverts a bool; null (e.g. an unknown bool?) gives false.
    /// </summary>
    public class BoolToInvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
