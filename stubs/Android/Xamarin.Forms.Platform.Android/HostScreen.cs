// Stand-in for the screen of the Android platform layer: follows the pages shown (main page, navigation,
// modal pages, popups), prints each one, sends Appearing/Disappearing, and turns page dialogs into
// HostDialogs that wait for an answer from the host or a test.
using System.Threading.Channels;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class HostScreen
    {
        static readonly object s_lock = new object();
        static readonly object s_subscriber = new object();
        static readonly List<string> s_lines = new List<string>();
        static readonly List<HostDialog> s_pending = new List<HostDialog>();
        static readonly HashSet<NavigationPage> s_watched = new HashSet<NavigationPage>();
        static readonly Channel<HostDialog> s_dialogs = Channel.CreateUnbounded<HostDialog>();
        static List<Page> s_visible = new List<Page>();
        static Application s_application;
        static Context s_context;
        static Page s_top;
        static bool s_shown;
        static bool s_subscribed;
        static bool s_refreshing;
        static bool s_dirty;

        // Each line printed, as it is printed.
        public static event Action<string> LineWritten;

        public static IReadOnlyList<string> Lines
        {
            get { lock (s_lock) return s_lines.ToArray(); }
        }

        // The page on top: popup, else modal page, else navigation top, else main page.
        public static Page CurrentPage => s_top;

        // Dialogs shown and not answered yet, oldest first.
        public static IReadOnlyList<HostDialog> PendingDialogs
        {
            get { lock (s_lock) return s_pending.ToArray(); }
        }

        // The next dialog shown and still open, in arrival order (each dialog is handed out once).
        public static async Task<HostDialog> NextDialogAsync(TimeSpan timeout)
        {
            using var cts = new CancellationTokenSource(timeout);
            try
            {
                HostDialog dialog;
                // A dialog answered before anyone asked for it is gone from the screen.
                while ((dialog = await s_dialogs.Reader.ReadAsync(cts.Token)).IsAnswered) { }
                return dialog;
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException($"No dialog within {timeout}.");
            }
        }

        // Creates the renderer exported for the element's type (null when none is) and gives it the element.
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null)
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, s_context);
            renderer.SetElement(element);
            return renderer;
        }

        public static void WriteLine(string line)
        {
            lock (s_lock) s_lines.Add(line);
            Console.WriteLine(line);
            LineWritten?.Invoke(line);
        }

        internal static void Attach(Application application, Context context)
        {
            if (s_application != null)
            {
                s_application.PropertyChanged -= OnApplicationPropertyChanged;
                s_application.ModalPushed -= OnModalChanged;
                s_application.ModalPopped -= OnModalChanged;
            }
            lock (s_lock)
            {
                s_lines.Clear();
                s_pending.Clear();
                while (s_dialogs.Reader.TryRead(out _)) { }
            }
            s_application = application;
            s_context = context;
            s_visible = new List<Page>();
            s_top = null;
            s_shown = false;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;

            if (s_subscribed)
                return;
            s_subscribed = true;
            PopupNavigation.Instance.Pushed += (sender, e) => Refresh();
            PopupNavigation.Instance.Popped += (sender, e) => Refresh();
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, args) => Add(HostDialog.Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, args) => Add(HostDialog.ActionSheet(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(s_subscriber, Page.PromptSignalName, (page, args) => Add(HostDialog.Prompt(args)));
        }

        // The activity is in the foreground: pages are shown from now on.
        internal static void Show()
        {
            s_shown = true;
            Refresh();
        }

        internal static void Answered(HostDialog dialog)
        {
            lock (s_lock) s_pending.Remove(dialog);
        }

        static void Add(HostDialog dialog)
        {
            lock (s_lock) s_pending.Add(dialog);
            WriteLine(dialog.ToString());
            s_dialogs.Writer.TryWrite(dialog);
        }

        static void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Refresh();
        }

        static void OnModalChanged(object sender, EventArgs e) => Refresh();

        static void OnNavigationChanged(object sender, NavigationEventArgs e) => Refresh();

        // Brings the screen up to date with the application's pages, on the main thread.
        static void Refresh()
        {
            if (!UiThread.IsCurrent)
            {
                UiThread.Post(Refresh);
                return;
            }
            if (s_refreshing)
            {
                s_dirty = true;
                return;
            }
            s_refreshing = true;
            try
            {
                do
                {
                    s_dirty = false;
                    RefreshOnce();
                } while (s_dirty);
            }
            finally
            {
                s_refreshing = false;
            }
        }

        static void RefreshOnce()
        {
            if (s_application == null || !s_shown)
                return;
            var visible = VisiblePages(s_application);
            var previous = s_visible;
            s_visible = visible;

            var top = visible.LastOrDefault();
            if (top != s_top)
            {
                s_top = top;
                if (top != null)
                    WriteLine("page: " + top.GetType().Name);
            }

            for (int i = previous.Count - 1; i >= 0; i--)
            {
                if (!visible.Contains(previous[i]))
                    previous[i].SendDisappearing();
            }
            foreach (var page in visible)
            {
                if (page is NavigationPage navigationPage && s_watched.Add(navigationPage))
                {
                    navigationPage.Pushed += OnNavigationChanged;
                    navigationPage.Popped += OnNavigationChanged;
                    navigationPage.PoppedToRoot += OnNavigationChanged;
                }
                if (!previous.Contains(page))
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
        }

        // The pages on screen, bottom first: the top modal page (else the main page) with the current pages
        // of its containers, then the popups.
        static List<Page> VisiblePages(Application application)
        {
            var pages = new List<Page>();
            var page = application.NavigationProxy.ModalStack.LastOrDefault() ?? application.MainPage;
            while (page != null && !pages.Contains(page))
            {
                pages.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            pages.AddRange(PopupNavigation.Instance.PopupStack);
            return pages;
        }
    }
}
