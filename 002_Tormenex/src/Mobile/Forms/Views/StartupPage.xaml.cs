/*
 * Code-behind for a Xamarin.Forms page whose content is loaded from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
	public partial class StartupPage : ContentPage
	{
		public StartupPage()
		{
			// Builds the controls declared in the page's XAML markup.
			InitializeComponent();
		}
	}
}
