/*
 * Provides the Android pieces behind the app's WebView: an effect with empty attach and detach
 * hooks, and chrome and view clients that TormenexWebViewRenderer installs. The chrome client
 * answers page permission requests by origin. The view client hands load errors to Forms and
 * cancels on certificate errors. Each handler sends exceptions to App Center crash tracking
 * instead of letting them escape into the Android callback.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using Java.Security;
using Android.Runtime;

namespace Tormenex.Mobile.Droid.Effects
{
    public class WebViewEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            
        }

        protected override void OnDetached()
        {

        }
    }
    #region WebViewCanOpenWindowsAutomatically
    public class CustomWebViewChrome : FormsWebChromeClient
    {
        public override void OnPermissionRequest(PermissionRequest request)
        {
            try
            {
                // Only the app's own pages, served by its local server, get what they ask for.
                if (request.Origin?.Host == "127.0.0.1" && request.Origin.Port == Tormenex.Mobile.Forms.Constants.LocalHttpServerPort)
                    request.Grant(request.GetResources());
                else
                    request.Deny();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
    #endregion

    public class CustomWebViewClient : FormsWebViewClient
    {
        public CustomWebViewClient(WebViewRenderer renderer) : base(renderer)
        {

        }

        protected CustomWebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            try
            {
                base.OnReceivedError(view, request, error);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public override void OnReceivedSslError(global::Android.Webkit.WebView view, SslErrorHandler handler, global::Android.Net.Http.SslError error)
        {
            try
            {
                // Cancelling aborts the page load instead of proceeding past the invalid
                // certificate.
                handler.Cancel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
