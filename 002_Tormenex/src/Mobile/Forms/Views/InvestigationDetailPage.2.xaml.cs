using FFImageLoading.Forms;
using Prism.Common;
using Prism.Navigation;
using Tormenex.Investigation.Core.Model;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.ApplicationSettings;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    /// <summary>
    /// Page de détails d'une enquête
    /// </summary>
    public partial class InvestigationDetailPage : ContentPage
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public InvestigationDetailPage()
        {
            // Builds the element tree declared in the XAML. The page holds no other logic:
            // everything it shows and every tap comes through the view model bindings.
            InitializeComponent();
        }
    }
}
