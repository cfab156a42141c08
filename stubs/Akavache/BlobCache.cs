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
        private static volatile ISecureBlobCache s_secure;

        // Started with the package name if Registrations.Start was not called first.
        public static ISecureBlobCache Secure
        {
            get
            {
                if (s_secure == null)
                {
                    Registrations.Start(AppInfo.PackageName);
                }

                return s_secure;
            }
            internal set => s_secure = value;
        }

        // In the app's data folder beside FileSystem.AppDataDirectory, not in it: the app serves that folder over HTTP.
        internal static string GetSecureFilePath(string applicationName)
        {
            var appDataFolder = Path.GetDirectoryName(FileSystem.AppDataDirectory);
            return Path.Combine(appDataFolder, "akavache", applicationName, "secure.json");
        }
    }
}
