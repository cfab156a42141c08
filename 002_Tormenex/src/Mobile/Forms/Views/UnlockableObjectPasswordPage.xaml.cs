/*
 * Password popup that focuses its entry once shown and routes the hardware back button to the
 * bound view model's cancel command.
 */
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class UnlockableObjectPasswordPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public UnlockableObjectPasswordPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Pour assurer que le curseur clignotant s'affiche bien
            Device.BeginInvokeOnMainThread(() => Entry.Focus());
        }

        protected override bool OnBackButtonPressed()
        {
            ((UnlockableObjectPasswordPageViewModel)BindingContext).CancelCommand.Execute();
            // Returning true marks the back press as handled, so the default popup dismissal is
            // skipped and the cancel command decides what happens.
            return true;
        }
    }
}
