// Stand-in for Xamarin.Forms.Maps' Position: a latitude/longitude pair (latitude clamped to ±90, longitude wrapped to ±180).
namespace Xamarin.Forms.Maps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            // Wrap into [-180, 180].
            var lon = (longitude + 180d) % 360d;
            if (lon < 0)
                lon += 360d;
            Longitude = lon == 0d && longitude > 0d ? 180d : lon - 180d;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
