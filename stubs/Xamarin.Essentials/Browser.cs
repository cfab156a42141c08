// Stand-in for Xamarin.Essentials.Browser: records each URL asked for and opens nothing.
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        private static readonly ConcurrentQueue<string> s_openedUris = new ConcurrentQueue<string>();

        // The URLs passed to OpenAsync, oldest first.
        public static IReadOnlyCollection<string> OpenedUris => s_openedUris.ToArray();

        public static Task OpenAsync(string uri)
        {
            s_openedUris.Enqueue(uri);
            return Task.CompletedTask;
        }
    }
}
