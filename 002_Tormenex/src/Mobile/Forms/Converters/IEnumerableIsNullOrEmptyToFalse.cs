/*
 * One-way converter: true for a non-empty enumerable, and false for null, for an empty enumerable
 * or for a value that is not enumerable.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    public class IEnumerableIsNullOrEmptyToFalse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A single MoveNext reads at most one item, so the sequence is never counted in full.
            return value is IEnumerable enumerable && enumerable.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
