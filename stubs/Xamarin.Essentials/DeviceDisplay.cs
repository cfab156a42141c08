// Stand-in for Xamarin.Essentials.DeviceDisplay: KeepScreenOn is only remembered.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
