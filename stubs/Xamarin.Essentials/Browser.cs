// Stand-in for Xamarin.Essentials.Browser: prints each URL asked for and opens nothing.
namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("browser: " + uri);
            return Task.CompletedTask;
        }
    }
}
