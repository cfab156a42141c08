using Prism.Ioc;
using Prism.Navigation;
using Tormenex.Mobile.Droid;
using Tormenex.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tormenex.Tests
{
    /// <summary>
    /// The one app of the test run, started as the host starts it (MainActivity), against the game server
    /// stand-in on loopback and a data folder of its own.
    /// </summary>
    public static class AppHost
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        static readonly Lazy<Task> s_started = new Lazy<Task>(StartAsync);

        public static GameServer.Server Server { get; private set; }

        public static MainActivity Activity { get; private set; }

        public static App App => (App)Application.Current;

        public static Task EnsureStartedAsync() => s_started.Value;

        public static T Resolve<T>() => App.Container.Resolve<T>();

        static async Task StartAsync()
        {
            var data = Path.Combine(Path.GetTempPath(), "tormenex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TORMENEX_DATA_DIR", data);
            Server = GameServer.Server.Start(0);
            Environment.SetEnvironmentVariable("TORMENEX_BACKEND_URL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("TORMENEX_FILES_URL", Server.BaseUrl);

            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            await WaitForPageAsync<Mobile.Forms.Views.MainPage>();
        }

        /// <summary>Runs on the app's main thread, as a tap would.</summary>
        public static Task OnMainAsync(Action action) => Device.InvokeOnMainThreadAsync(action);

        public static Task<T> OnMainAsync<T>(Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);

        public static async Task<TPage> WaitForPageAsync<TPage>() where TPage : Page
        {
            var until = DateTime.UtcNow + Timeout;
            while (!(HostScreen.CurrentPage is TPage))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"{typeof(TPage).Name} not shown; {HostScreen.CurrentPage?.GetType().Name} is.");
                await Task.Delay(20);
            }
            return (TPage)HostScreen.CurrentPage;
        }

        public static async Task<TViewModel> WaitForViewModelAsync<TPage, TViewModel>() where TPage : Page
            => (TViewModel)(await WaitForPageAsync<TPage>()).BindingContext;

        public static Task<HostDialog> NextDialogAsync() => HostScreen.NextDialogAsync(Timeout);

        public static async Task<HostDialog> AnswerNextDialogAsync(string answer)
        {
            var dialog = await NextDialogAsync();
            dialog.Answer(answer);
            return dialog;
        }

        /// <summary>Back to the home page with no dialog left open, as after a fresh start.</summary>
        public static async Task ResetAsync()
        {
            await EnsureStartedAsync();
            foreach (var dialog in HostScreen.PendingDialogs)
                dialog.Answer(null);
            var result = await OnMainAsync(() => Resolve<INavigationService>().NavigateAsync("/NavigationPage/MainPage"));
            Assert.True(result.Success, result.Exception?.ToString());
            await WaitForPageAsync<Mobile.Forms.Views.MainPage>();
        }
    }
}
