// Stand-in for Rg.Plugins.Popup: the popup page, a ContentPage shown above the current page.
using Rg.Plugins.Popup.Settings;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage),
                PopupDefaults.CloseWhenBackgroundIsClicked);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // False lets the host pop the popup on a hardware back press.
        protected override bool OnBackButtonPressed() => false;
    }
}
