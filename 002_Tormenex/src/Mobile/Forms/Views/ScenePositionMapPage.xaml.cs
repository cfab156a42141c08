/*
 * Code-behind for a popup page holding a map that, once its binding context is a
 * ScenePositionMapPageViewModel, gives that view model the map's MoveToRegion method so it can
 * move the map.
 */
using Rg.Plugins.Popup.Pages;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScenePositionMapPage : PopupPage
    {
        public ScenePositionMapPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context, or null, leaves no delegate assigned.
            if (this.BindingContext is ScenePositionMapPageViewModel vm)
            {
                vm.MoveToRegion = this.Map.MoveToRegion;
            }
        }
    }
}
