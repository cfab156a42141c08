/*
 * Defines a Grid-based game scene screen whose layout comes from its paired XAML.
 */
using Prism.Navigation;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens
{
    public partial class QuestionsScreen : Grid, IGameSceneScreen
    {
        public QuestionsScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both screen lifecycle hooks are empty, so calling them does nothing.
        /// </summary>
        public void OnAppearing()
        {  
        }

        public void OnDisappearing()
        {
        }
    }
}
