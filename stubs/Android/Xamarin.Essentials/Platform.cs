// Stand-in for Xamarin.Essentials.Platform (Android part): the current activity and the app context.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext { get; private set; }

        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            AppContext = activity;
        }
    }
}
