/*
 * One-way converter: true for a string that holds at least one non-whitespace character.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    public class StringIsNullOrWhiteSpaceToFalse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast turns a value that is not a string into null, so a number gives false,
            // and so does "  ".
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
