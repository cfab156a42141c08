/*
 * Inventory screen built as a Grid from compiled XAML; its appearance hooks do nothing, and its
 * list drops each selection right after it is made.
 */
using Tormenex.Mobile.Forms.Services.GameLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryScreen : Grid, IGameSceneScreen
    {
        public InventoryScreen()
        {
            InitializeComponent();
        }

        public void OnAppearing()
        {
            
        }

        public void OnDisappearing()
        {
            
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection fires ItemSelected again with a null item, which this check
            // ignores.
            if (e.SelectedItem != null)
                (sender as ListView).SelectedItem = null;
        }
    }
}
