/*
 * Holds a startup screen for three seconds, then replaces the navigation stack with the main page
 * inside a navigation page.
 */
using System.Threading.Tasks;
using Prism.Navigation;
using Tormenex.Mobile.Forms.Navigation;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class StartupPageViewModel : INavigatedAware
    {
        #region --- Injected Services ---

        private readonly INavigationService _navigationService;
        #endregion

        public StartupPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await Task.Delay(3000);

            // The leading slash makes this an absolute navigation in Prism, so the startup page is
            // not left on the back stack.
            await _navigationService.NavigateAsync("/NavigationPage/MainPage", new MainPageViewModel.Input().AsPrism());
        }
    }
}
