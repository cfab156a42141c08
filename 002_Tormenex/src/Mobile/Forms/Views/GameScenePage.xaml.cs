/*
 * Xamarin.Forms page that sends the hardware back button to its view model's back-navigation
 * command instead of the default pop.
 */
using Prism.Plugin.Popups;
using Tormenex.Mobile.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class GameScenePage : ContentPage
    {
        public GameScenePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as GameScenePageViewModel).NavigateBackCommand.Execute();
            // Returning true marks the press as handled, so Xamarin.Forms does not also pop the
            // page itself.
            return true;
        }
    }
}
