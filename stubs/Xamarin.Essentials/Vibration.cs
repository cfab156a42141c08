// Stand-in for Xamarin.Essentials.Vibration: there is no motor; the call does nothing.
namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate()
        {
        }
    }
}
