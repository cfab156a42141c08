using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvestigationDetailPage : ContentPage
    {
        public InvestigationDetailPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Throws unless BindingContext is an InvestigationDetailPageViewModel.
            var result = ((InvestigationDetailPageViewModel)this.BindingContext);
            result.NavigateBackCommand.Execute();
            // True cancels default back handling; the view model's command navigates instead.
            return true;
        }

    }
}
