// Stand-in for Xamarin.Essentials.FileSystem: app data and cache folders under the TORMENEX_DATA_DIR data folder.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => GetFolder("files");

        public static string CacheDirectory => GetFolder("cache");

        // Read at each use, so a test can move it in-process.
        internal static string DataFolder
        {
            get
            {
                var dataFolder = Environment.GetEnvironmentVariable("TORMENEX_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dataFolder))
                {
                    dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tormenex");
                }

                return Path.GetFullPath(dataFolder);
            }
        }

        private static string GetFolder(string name)
        {
            var folder = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
