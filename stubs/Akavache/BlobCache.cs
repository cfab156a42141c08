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

        // Under the app data directory, so the values survive a restart.
        internal static string GetSecureFilePath(string applicationName)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "akavache", applicationName, "secure.json");
        }
    }
}
