/*
 * One-way converter that upper-cases a string by invariant rules and ignores the culture passed in
 * by the binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    public class StringToUppercase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or one that is not a string, gives null rather than its ToString text.
            return (value as string)?.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
