/*
 * Popup page that sends the hardware back button to the bound view model's cancel command instead
 * of the default back handling.
 */
using Rg.Plugins.Popup.Pages;
using Tormenex.Mobile.Forms.ViewModels;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class BodyPartPickerPage : PopupPage
    {
        public BodyPartPickerPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ((BodyPartPickerPageViewModel)this.BindingContext).CancelCommand.Execute();
            // Returning true marks the back press as handled.
            return true;
        }
    }
}
