/*
 * Popup page that sends the back button to its view model's cancel command instead of the default
 * back handling.
 */
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInputPage:Rg.Plugins.Popup.Pages.PopupPage
    {
        public TextInputPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ((TextInputPageViewModel)BindingContext).CancelCommand.Execute();
            // Returning true marks the back press as handled, so cancelling is left to the
            // command.
            return true;
        }
    }

}
