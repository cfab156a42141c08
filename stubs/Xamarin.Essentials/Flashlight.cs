// Stand-in for Xamarin.Essentials.Flashlight: there is no lamp; the calls succeed and print it.
namespace Xamarin.Essentials
{
    public static class Flashlight
    {
        public static Task TurnOnAsync()
        {
            Console.WriteLine("flashlight: on");
            return Task.CompletedTask;
        }

        public static Task TurnOffAsync()
        {
            Console.WriteLine("flashlight: off");
            return Task.CompletedTask;
        }
    }
}
