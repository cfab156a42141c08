// Stand-in for Android.OS: Bundle, and the main (UI) thread with its own SynchronizationContext.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    // The one main thread of the process: a queue of work run in order, with a SynchronizationContext
    // that posts back to it.
    internal static class UiThread
    {
        static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        static readonly object s_lock = new object();
        static Thread s_thread;

        public static bool IsCurrent => Thread.CurrentThread == s_thread;

        public static void Start()
        {
            lock (s_lock)
            {
                if (s_thread != null)
                    return;
                s_thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                s_thread.Start();
            }
        }

        public static void Post(Action action)
        {
            Start();
            s_queue.Add(action);
        }

        // Runs the action on the main thread and waits for it; its exception is rethrown to the caller.
        public static void Run(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in s_queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("Unhandled exception on the main thread: " + e); }
            }
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
