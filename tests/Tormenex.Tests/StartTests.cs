/*
 * Starts the app host once and checks what the Android main activity shows at launch. The first
 * two page entries in the host screen log must be StartupPage then MainPage, the start page must
 * be bound to a MainPageViewModel, and the application root must be a NavigationPage.
 */
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tormenex.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task MainActivityShowsStartupPageThenMainPageWithItsViewModel()
        {
            await AppHost.EnsureStartedAsync();

            // Only lines with the "page:" prefix count, and only the first two, so any later
            // navigation does not change the result.
            var pages = HostScreen.Lines.Where(l => l.StartsWith("page:")).Take(2);
            Assert.Equal(new[] { "page: StartupPage", "page: MainPage" }, pages);
            Assert.IsType<MainPageViewModel>(AppHost.StartPage.BindingContext);
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
        }
    }
}
