// Stand-in for Xamarin.Forms.Maps' MapSpan: a region of the map (center and extent), never narrower than a tiny minimum.
namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        const double MinimumDegrees = 1e-5;
        const double KilometersPerDegree = 111.32d;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumDegrees), 90d);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumDegrees), 180d);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        // Half the smaller side of the span.
        public Distance Radius
        {
            get
            {
                var latKm = LatitudeDegrees * KilometersPerDegree;
                var lonKm = LongitudeDegrees * KilometersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180d);
                return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2d);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2d * radius.Kilometers / KilometersPerDegree;
            var cosLat = Math.Cos(center.Latitude * Math.PI / 180d);
            var lonDegrees = cosLat < 1e-9 ? 360d : latDegrees / cosLat;
            return new MapSpan(center, latDegrees, lonDegrees);
        }
    }
}
