/*
 * A log grid that clears list selection after each tap; when given a view model, it installs a
 * handler that sends the model's log scene groups as JSON to a web view script function.
 */
using Tormenex.Mobile.Forms.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens
{
    public partial class LogScreen : Grid
    {
        public LogScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting SelectedItem to null raises this event again with a null item, so the check
        /// makes the second call do nothing.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clear selection.
            if (e.SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {

                // The cast throws if the binding context is any other type.
                LogScreenViewModel vm = (LogScreenViewModel)BindingContext;
                vm.SendMessageToWebViewHandler = message =>
                {
                    string jsonString = JsonConvert.SerializeObject(vm.LogSceneGroups);

                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        // On iOS, quotes and control characters are escaped as in a JavaScript
                        // string literal, with no surrounding quotes added.
                        jsonString = System.Web.HttpUtility.JavaScriptStringEncode(jsonString);
                    }

                    string methodCallString = $"window.onLogEntriesReceived({jsonString})";
                    // Returns the evaluation task so the view model's caller can await the
                    // script's result.
                    return this.WebView.EvaluateJavaScriptAsync(methodCallString);
                };
            }
        }
    }
}
