// Stand-in for Xamarin.Essentials.AppInfo: fixed package name and version.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => "com.tormenex.mobile";

        public static string VersionString => "1.0";
    }
}
