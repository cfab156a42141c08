// Stand-in for Xamarin.Essentials.Vibration: there is no motor; the call prints it.
namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate() => Console.WriteLine("vibration");
    }
}
