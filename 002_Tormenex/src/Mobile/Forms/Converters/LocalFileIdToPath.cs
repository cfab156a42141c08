using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Converters
{
    /// <summary>
    /// A file id to its path in the installed packages folder, where package files are extracted
    /// flat under their id; null stays null. Resolved from the container.
    /// </summary>
    public class LocalFileIdToPath : IValueConverter
    {
        private readonly Services.InvestigationDataStore.InvestigationDataStore _investigationDataStore;

        public LocalFileIdToPath(Services.InvestigationDataStore.InvestigationDataStore investigationDataStore)
        {
            _investigationDataStore = investigationDataStore;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return Path.Combine(_investigationDataStore.GetInvestigationLocalPackagesDirectory(), value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
