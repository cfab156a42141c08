using Tormenex.Mobile.Forms.Models;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class InvestigationDetailPage : ContentPage
    {
        public InvestigationDetailPage()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
