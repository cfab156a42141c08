// Stand-in for Xamarin.Essentials.Flashlight: there is no lamp; the calls succeed and do nothing.
namespace Xamarin.Essentials
{
    public static class Flashlight
    {
        public static Task TurnOnAsync() => Task.CompletedTask;

        public static Task TurnOffAsync() => Task.CompletedTask;
    }
}
