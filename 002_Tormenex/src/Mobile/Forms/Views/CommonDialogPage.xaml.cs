/*
 * A popup dialog built from compiled XAML that ignores the hardware back button and requires any
 * binding context it receives to be a CommonDialogPageViewModel.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Settings;
using Tormenex.Mobile.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommonDialogPage : PopupPage
	{
        public CommonDialogPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the back button never closes this
            // popup.
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // The cast result is discarded, so its only effect is to throw
                // InvalidCastException when a non-null context is another type.
                _ = (CommonDialogPageViewModel)BindingContext;

            }
        }

        void WebView_Navigated(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            
        }

        void WebView_Navigating(System.Object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {

        }
    }
}
