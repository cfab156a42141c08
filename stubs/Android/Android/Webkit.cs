// Stand-in for Android.Views, Android.Webkit, Android.Net and Android.Net.Http: a web view that keeps its settings and
// clients so that they can be read back; nothing is loaded or drawn.
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1,
        CompatibilityMode = 2,
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public WebChromeClient WebChromeClient { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
    }

    // Defaults are Android's.
    public class WebSettings : Java.Lang.Object
    {
        bool _mediaPlaybackRequiresUserGesture = true;

        internal WebSettings() { }

        public bool AllowFileAccess { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool SafeBrowsingEnabled { get; set; } = true;
        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;

        public bool MediaPlaybackRequiresUserGesture() => _mediaPlaybackRequiresUserGesture;

        public void SetMediaPlaybackRequiresUserGesture(bool require) => _mediaPlaybackRequiresUserGesture = require;
    }

    public interface IWebResourceRequest { }

    public class WebResourceError : Java.Lang.Object { }

    public class PermissionRequest : Java.Lang.Object
    {
        readonly string[] _resources;

        public PermissionRequest(string origin, string[] resources)
        {
            Origin = Android.Net.Uri.Parse(origin);
            _resources = resources;
        }

        public Android.Net.Uri Origin { get; }

        public string[] GrantedResources { get; private set; }

        public bool Denied { get; private set; }

        public string[] GetResources() => _resources;

        public void Grant(string[] resources) => GrantedResources = resources;

        public void Deny() => Denied = true;
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        /// <summary>
        /// This does nothing in this stub, whereas on Android it cancels the load.
        /// </summary>
        public void Cancel() { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }

        protected WebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri _uri;

        Uri(System.Uri uri) => _uri = uri;

        public string Host => _uri.Host;

        /// <summary>
        /// Gives the scheme's default port (443 for https) when none is written, where Android's
        /// Uri gives -1.
        /// </summary>
        public int Port => _uri.Port;

        /// <summary>
        /// Throws on any string that System.Uri rejects, such as a relative one, whereas Android's
        /// Uri.parse does not validate its input.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }
}
