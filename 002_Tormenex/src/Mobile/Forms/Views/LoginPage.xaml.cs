using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Going back through the view model hands the caller an empty Output, so its task
            // completes.
            ((LoginPageViewModel)BindingContext).NavigateBackCommand.Execute();
            return true;
        }
    }
}
