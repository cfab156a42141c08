using Rg.Plugins.Popup.Pages;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BodyPartAspectPickerPage : PopupPage
    {
        public BodyPartAspectPickerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The hardware back button runs the view model's CancelCommand, so BindingContext must
        /// already be a BodyPartAspectPickerPageViewModel or the cast throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((BodyPartAspectPickerPageViewModel)this.BindingContext).CancelCommand.Execute();

            // Returning true marks the back press as handled, so the default back navigation does
            // not also run.
            return true;
        }
    }
}
