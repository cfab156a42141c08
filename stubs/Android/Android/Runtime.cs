// Stand-in for Android.Runtime (Xamarin.Android): the handle ownership enum and the resource id fix-up hook.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16,
    }

    public static class ResourceIdManager
    {
        // Resource ids are fixed here: nothing to update.
        public static void UpdateIdValues() { }
    }
}
