/*
 * Android renderer for the Forms WebView that, each time a new element is attached, sets the
 * native WebView's options and replaces its clients with the custom ones from the Effects
 * namespace.
 */
using Android.Content;
using Android.Webkit;
using Microsoft.AppCenter.Crashes;
using Tormenex.Mobile.Droid.Effects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Tormenex.Mobile.Droid.Renderers
{
    public class TormenexWebViewRenderer : WebViewRenderer
    {
        public TormenexWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            // Runs first because it creates Control, which the settings below configure.
            base.OnElementChanged(e);
            try
            {
                if (e.NewElement != null)
                {
                    Control.Settings.SetMediaPlaybackRequiresUserGesture(false);
                    Control.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
                    // File URLs can be loaded, but pages loaded from them may not read other files
                    // or other origins.
                    Control.Settings.AllowFileAccess = true;
                    Control.Settings.AllowFileAccessFromFileURLs = false;
                    Control.Settings.AllowUniversalAccessFromFileURLs = false;
                    Control.Settings.AllowContentAccess = true;
                    Control.Settings.DomStorageEnabled = true;
                    Control.Settings.JavaScriptEnabled = true;
                    Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    Control.Settings.SafeBrowsingEnabled = false;

                    // Gets this renderer so the Forms base client can still raise the element's
                    // navigation events.
                    Control.SetWebViewClient(new CustomWebViewClient(this));
                    Control.SetWebChromeClient(new CustomWebViewChrome());
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

    }
}
