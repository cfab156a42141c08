/*
 * Connects a WebView to its view model in both directions. Once a view model is bound, it gets a
 * delegate that turns outgoing messages into JSON and passes them to a page-side script handler.
 * Navigations to the custom-scheme ready URL are intercepted to send the assets directory path
 * into the page.
 */
using System;
using Newtonsoft.Json;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Web;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class GuestGameSessionPage : ContentPage
    {

        public GuestGameSessionPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context can be reset to null. A context of any other type makes the cast
            // throw.
            if (BindingContext != null)
            {
                ((GuestGameSessionPageViewModel) BindingContext).SendMessageToWebViewHandler = message =>
                {
                    var json = JsonConvert.SerializeObject(message);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // https://stackoverflow.com/q/17390787/338683
                        json = HttpUtility.JavaScriptStringEncode(json);
                    }

                    // The `&&` guard turns the call into a no-op until the page defines
                    // onMessageReceived.
                    var script = $"window.onMessageReceived && window.onMessageReceived({json})";
                    return WebView.EvaluateJavaScriptAsync(script);
                };
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var viewModel = BindingContext as GuestGameSessionPageViewModel;

            // Processing views reaady event
            if (e.Url.StartsWith("tormenex://") && e.Url.StartsWith("tormenex://ready"))
            {
                WebView.EvaluateJavaScriptAsync($"window.onInvestigationAssetsDirectoryPathReceived('{HttpUtility.JavaScriptStringEncode(viewModel.InvestigationAssetsDirectoryPath)}')");
                // Cancelling stops the WebView from trying to load the custom-scheme URL.
                e.Cancel = true;
            }
        }

    }
}
