// Stand-in for Xamarin.Essentials.Geolocation: the position comes from the TORMENEX_POSITION setting ("lat,lon").
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        // Read at each call; unset means no position (null), as when no fix can be had.
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return Task.FromCanceled<Location>(cancelToken);
            }

            var position = Environment.GetEnvironmentVariable("TORMENEX_POSITION");
            if (string.IsNullOrWhiteSpace(position))
            {
                return Task.FromResult<Location>(null);
            }

            try
            {
                var parts = position.Split(',');
                if (parts.Length != 2)
                {
                    throw new FormatException($"TORMENEX_POSITION must be \"lat,lon\": {position}");
                }

                return Task.FromResult(new Location(
                    double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                    double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture)));
            }
            catch (FormatException ex)
            {
                return Task.FromException<Location>(ex);
            }
        }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    // Accuracy and timeout are taken and not kept: the position comes from the setting at once.
    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }
}
