/*
 * Connects the bound analysis view model to the embedded web view, serializing each outgoing
 * message to JSON and handing it to a page-side JavaScript callback; navigation to tormenex links
 * is cancelled.
 */
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Web;

namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens {
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class AnalysisScreen : Grid {

      public AnalysisScreen() {
         InitializeComponent();
      }

      protected override void OnBindingContextChanged() {
         base.OnBindingContextChanged();
         // The handler is reassigned on every non-null binding context, and the cast requires an
         // AnalysisScreenViewModel.
         if(BindingContext != null) {
            ((AnalysisScreenViewModel)BindingContext).SendMessageToWebViewHandler = message => {
               var jsonMessage = JsonConvert.SerializeObject(message);
               if(Device.RuntimePlatform == Device.iOS) {
                  // On iOS the JSON text is further escaped with JavaScriptStringEncode before
                  // injection.
                  jsonMessage = HttpUtility.JavaScriptStringEncode(jsonMessage);
               }
               // The guard makes the script do nothing when the page has not defined
               // onLogEntriesReceived.
               var injectedJavaScript = $"window.onLogEntriesReceived && window.onLogEntriesReceived({jsonMessage})";
               return WebView.EvaluateJavaScriptAsync(injectedJavaScript);
            };
         }
      }

      private void WebView_Navigated(object sender, WebNavigatedEventArgs e) {
      }

      private void WebView_Navigating(object sender, WebNavigatingEventArgs e) {
         // Links with the tormenex scheme are never loaded in the WebView.
         if (e.Url.StartsWith("tormenex://")) {
            e.Cancel = true;
         }
      }
   }
}
