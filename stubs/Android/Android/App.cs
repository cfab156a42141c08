// Stand-in for Android.App.Activity: lifecycle callbacks that the host runs on the main thread.
using Android.OS;

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }

        // Android 12 and later: back on the root activity sends it to the background.
        public virtual void OnBackPressed()
        {
            OnPause();
            OnStop();
        }

        // What the Android framework does: each call runs on the main thread and returns when it is done.
        public void PerformCreate(Bundle savedInstanceState) => UiThread.Run(() => OnCreate(savedInstanceState));
        public void PerformStart() => UiThread.Run(OnStart);
        public void PerformResume() => UiThread.Run(OnResume);
        public void PerformPause() => UiThread.Run(OnPause);
        public void PerformStop() => UiThread.Run(OnStop);
        public void PerformBackPressed() => UiThread.Run(OnBackPressed);
    }
}
