// Stand-in for Android.Content and Android.Content.Res: a context whose assets are files in a folder.
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>
        /// Assets are read from an Assets folder beside the program, not from the app package.
        /// </summary>
        public AssetManager Assets { get; } = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        readonly string _root;

        internal AssetManager(string root) => _root = root;

        public Stream Open(string fileName)
        {
            var path = Path.Combine(_root, fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException("Asset not found: " + fileName, path);
            return File.OpenRead(path);
        }
    }
}
