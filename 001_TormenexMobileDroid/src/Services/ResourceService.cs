using Tormenex.Mobile.Forms.Services;
using System.IO;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Droid.Services
{
    public class ResourceService : IResourceService
    {
        public Stream GetStream(string path)
        {   
            // The path is relative to the APK's assets folder.
            return Platform.AppContext.Assets.Open(path);
        }

        public string GetFullPath(string path)
        {
            return "file:///android_asset/" + path;
        }
    }
}
