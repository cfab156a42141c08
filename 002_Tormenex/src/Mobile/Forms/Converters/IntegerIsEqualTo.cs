using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    /// <summary>
    /// True when the bound integer equals Value, e.g. the selected tab index.
    /// </summary>
    public class IntegerIsEqualTo : IValueConverter
    {
        public int Value { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int i && i == Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
