// Stand-in for the screen of the Android platform layer: follows the pages shown (main page, navigation,
// modal pages, popups), prints each one with its visible content, sends Appearing/Disappearing, gives
// the web views their renderers, takes taps, typing and the camera's codes on what it printed, and turns
// page dialogs into HostDialogs that wait for an answer from the host or a test.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using ZXing.Net.Mobile.Forms;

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
        static readonly ConditionalWeakTable<WebView, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<WebView, IVisualElementRenderer>();
        // What answers a tap or takes text on the screen last printed, numbered from 1.
        static readonly List<object> s_targets = new List<object>();
        static List<Page> s_visible = new List<Page>();
        static Application s_application;
        static Context s_context;
        static Page s_top;
        static bool s_shown;
        static bool s_subscribed;
        static bool s_refreshing;
        static bool s_dirty;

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
            var changed = top != s_top;
            s_top = top;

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
                    AttachRenderers(page);
                    page.SendAppearing();
                }
            }
            if (changed)
                PrintScreen();
        }

        // The web views of a page get their renderer when it is shown, hidden ones too.
        static void AttachRenderers(Element element)
        {
            if (element is WebView webView && !s_renderers.TryGetValue(webView, out _))
                s_renderers.Add(webView, CreateRenderer(webView));
            foreach (var child in ((IElementController)element).LogicalChildren)
                AttachRenderers(child);
        }

        // Prints the page on top again.
        public static void Look() => UiThread.Run(PrintScreen);

        // A finger on element N of the last screen: false when no such number is on it.
        public static bool Tap(int number)
        {
            var target = Target(number);
            if (target == null)
                return false;
            UiThread.Run(() =>
            {
                if (target is Button button)
                    ((IButtonController)button).SendClicked();
                else if (target is Row row)
                {
                    ((IListViewController)row.List).NotifyRowTapped(0, row.Index, row.Cell);
                    if (row.Cell is ViewCell cell)
                        SendTapped(cell.View);
                }
                else if (target is View view)
                    SendTapped(view);
            });
            return true;
        }

        // The keyboard types into entry N of the last screen: false when no such entry is on it.
        public static bool Type(int number, string text)
        {
            if (Target(number) is not InputView input)
                return false;
            UiThread.Run(() => input.Text = text);
            return true;
        }

        // The camera reads a code, from its own thread: false when no scanner on screen takes it.
        public static bool Scan(string text)
        {
            ZXingScannerView scanner = null;
            UiThread.Run(() => scanner = s_top == null ? null : Find<ZXingScannerView>(s_top));
            return scanner != null && scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }

        static object Target(int number)
        {
            object target = null;
            UiThread.Run(() => target = number > 0 && number <= s_targets.Count ? s_targets[number - 1] : null);
            return target;
        }

        // A recognizer that needs two taps gets them, and fires once.
        static void SendTapped(View view)
        {
            foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                recognizer.SendTapped(view);
        }

        static T Find<T>(Element element) where T : Element
        {
            if (Hidden(element))
                return null;
            return element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);
        }

        static void PrintScreen()
        {
            s_targets.Clear();
            if (s_top == null)
                return;
            WriteLine("page: " + s_top.GetType().Name);
            foreach (var child in ((IElementController)s_top).LogicalChildren)
                Print(child, 1, false);
        }

        // One line an element that shows something, indented by depth; an element that answers a tap
        // shows its own text, else the texts inside it, else its image, and only its inner targets follow.
        static void Print(Element element, int depth, bool inTarget)
        {
            if (Hidden(element))
                return;
            var indent = new string(' ', depth * 2);
            if (element is ListView list)
            {
                for (int i = 0; i < list.TemplatedItems.Count; i++)
                {
                    var cell = list.TemplatedItems[i];
                    var text = cell is TextCell textCell ? Join(new[] { Clean(textCell.Text), Clean(textCell.Detail) }) : Join(Texts(((ViewCell)cell).View));
                    WriteLine($"{indent}[{Number(new Row(list, i, cell))}] {text}");
                }
                return;
            }
            var isTarget = IsTarget(element);
            if (isTarget)
            {
                var text = Describe(element) ?? Join(Texts(element));
                if (text.Length == 0)
                    text = Join(Images(element));
                WriteLine($"{indent}[{Number(element)}] {text}");
            }
            else if (!inTarget && Describe(element) is string own)
                WriteLine(indent + own);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Print(child, depth + 1, inTarget || isTarget);
        }

        static bool Hidden(Element element) => element is VisualElement visual && !visual.IsVisible;

        // What answers a tap or takes text.
        static bool IsTarget(Element element) => element is Button || element is InputView
            || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static int Number(object target)
        {
            s_targets.Add(target);
            return s_targets.Count;
        }

        // What an element shows of its own, or null.
        static string Describe(Element element) => element switch
        {
            Label label => NullIfEmpty(Clean(label.FormattedText?.ToString() ?? label.Text)),
            Button button => NullIfEmpty(Clean(button.Text)),
            InputView input => $"entry \"{input.Placeholder}\": {input.Text}",
            ZXingBarcodeImageView barcode => "qr code: " + barcode.BarcodeValue,
            Image image => image.Source switch
            {
                FileImageSource file => "image " + file.File,
                UriImageSource uri => "image " + uri.Uri,
                _ => null,
            },
            WebView webView => "web view " + (webView.Source as UrlWebViewSource)?.Url,
            MediaElement media => $"video {media.Source} ({(media.CurrentState == MediaElementState.Playing ? "playing" : "not playing")})",
            Map map => "map: " + string.Join("; ", map.Pins.Select(pin => $"{pin.Label} ({pin.Position.Latitude}, {pin.Position.Longitude})")),
            ZXingScannerView scanner => (scanner.IsScanning, scanner.IsTorchOn) switch
            {
                (true, true) => "camera (scanning, torch on)",
                (true, false) => "camera (scanning)",
                (false, true) => "camera (torch on)",
                _ => "camera",
            },
            _ => null,
        };

        // The label and button texts inside an element, not counting inner targets.
        static IEnumerable<string> Texts(Element element) => Inside(element).Where(e => e is Label || e is Button).Select(Describe);

        static IEnumerable<string> Images(Element element) => Inside(element).OfType<Image>().Select(Describe);

        static IEnumerable<Element> Inside(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (Hidden(child) || IsTarget(child))
                    continue;
                yield return child;
                foreach (var inner in Inside(child))
                    yield return inner;
            }
        }

        // Icon font glyphs (private use area) are drawings, not text.
        static string Clean(string text) => text == null ? null : Regex.Replace(text, "[\uE000-\uF8FF]+", "(icon)").Trim();

        static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;

        static string Join(IEnumerable<string> texts) => string.Join(" ", texts.Where(text => !string.IsNullOrEmpty(text)));

        sealed record Row(ListView List, int Index, Cell Cell);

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
