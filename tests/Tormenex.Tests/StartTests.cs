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

            var lines = HostScreen.Lines;
            Assert.Equal("page: StartupPage", lines.First(l => l.StartsWith("page:")));
            Assert.Contains("page: MainPage", lines);
            var page = await AppHost.WaitForPageAsync<MainPage>();
            Assert.IsType<MainPageViewModel>(page.BindingContext);
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
        }
    }
}
