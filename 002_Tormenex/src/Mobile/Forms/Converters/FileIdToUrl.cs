using System;
using System.Globalization;
using System.Web;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    /// <summary>
    /// A remote file id to its download URL on the file server; null stays null.
    /// </summary>
    public class FileIdToUrl : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return $"{Constants.Backend.FilesBaseUrl}/api/file/download?id={HttpUtility.UrlEncode(value.ToString())}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
