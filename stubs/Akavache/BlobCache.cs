// Stand-in for Akavache's BlobCache and Registrations: the secure cache, started for an application name.
using Xamarin.Essentials;

namespace Akavache
{
    public static class Registrations
    {
        // Starts the cache afresh from its file (so calling it again reloads what was stored).
        public static void Start(string applicationName)
        {
            BlobCache.Secure = new JsonFileBlobCache(BlobCache.GetSecureFilePath(applicationName));
        }
    }

    public static class BlobCache
    {
        // Set by Registrations.Start, which the app calls before any use.
        public static ISecureBlobCache Secure { get; internal set; }

        // Under the app data directory, so the values survive a restart.
        internal static string GetSecureFilePath(string applicationName)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "akavache", applicationName, "secure.json");
        }
    }
}
