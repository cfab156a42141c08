// Stand-in for Android.Runtime (Xamarin.Android): the handle ownership enum and the resource id fix-up hook.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
    }

    public static class ResourceIdManager
    {
        // Resource ids are fixed here: nothing to update.
        public static void UpdateIdValues() { }
    }
}
