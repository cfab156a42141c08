// Stand-in for Xamarin.Essentials.Location: a point, and the real great-circle distance between points.
namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum DistanceUnits
    {
        Kilometers = 0
    }

    public static class LocationExtensions
    {
        private const double MeanEarthRadiusInKilometers = 6371.0;

        // Haversine formula on a sphere of the Earth's mean radius, in kilometers.
        public static double CalculateDistance(this Location locationStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            var dLat = ToRadians(latitudeEnd - locationStart.Latitude);
            var dLon = ToRadians(longitudeEnd - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return MeanEarthRadiusInKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
