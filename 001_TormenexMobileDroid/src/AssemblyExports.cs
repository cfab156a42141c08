using Tormenex.Mobile.Droid.Effects;
using Tormenex.Mobile.Droid.Renderers;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(WebView), typeof(TormenexWebViewRenderer))]
[assembly: ResolutionGroupName("Tormenex")]
[assembly: ExportEffect(typeof(WebViewEffect), "WebViewEffect")]
