/*
 * Defines a popup page whose content is built from its paired XAML markup on construction.
 */
using Rg.Plugins.Popup.Pages;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class MultiplayerServerInfoPage : PopupPage
    {
        public MultiplayerServerInfoPage()
        {
            InitializeComponent();
        }
    }
}
