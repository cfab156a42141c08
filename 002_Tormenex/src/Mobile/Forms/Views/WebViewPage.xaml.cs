/*
 * Hosts a WebView that loads the local web view URL five seconds after each appearance;
 * OnAppearing runs on every appearance, so the source is set again each time.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(5000);
        
            WebView.Source = new UrlWebViewSource
            {
                Url = Constants.LocalWebViewUrl
            };
        }
    }
}
