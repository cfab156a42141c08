// Stand-in for Xamarin.Essentials.MainThread: goes through Xamarin.Forms' main-thread dispatcher (Device).
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        // Runs inline when already on the main thread, otherwise posts.
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Device.BeginInvokeOnMainThread(action);
            }
        }

        // Inline on the main thread, so a caller there cannot deadlock on it.
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }

            return Device.InvokeOnMainThreadAsync(funcTask);
        }
    }
}
