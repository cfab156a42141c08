using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Tormenex.Mobile.Droid;
using Tormenex.Mobile.Forms;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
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

        /// <summary>The page the start ended on.</summary>
        public static Page StartPage { get; private set; }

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
            StartPage = await WaitForPageAsync<MainPage>();
        }

        /// <summary>Runs on the app's main thread, as a tap would.</summary>
        public static Task OnMainAsync(Action action) => Device.InvokeOnMainThreadAsync(action);

        public static Task<T> OnMainAsync<T>(Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);

        public static async Task<TPage> WaitForPageAsync<TPage>() where TPage : Page
        {
            await WaitUntilAsync(() => HostScreen.CurrentPage is TPage && HostScreen.CurrentPage.BindingContext != null);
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

        /// <summary>
        /// Identifies on MainPage with a ticket number and its secret code, typed as the player does
        /// (JOUER, "Saisie manuelle", then the two text inputs).
        /// </summary>
        public static async Task TypeTicketAsync(string ticket, string secret)
        {
            var main = (MainPageViewModel)(await WaitForPageAsync<MainPage>()).BindingContext;
            await OnMainAsync(() => main.StartGameCommand.Execute());
            await AnswerNextDialogAsync("Saisie manuelle");
            await TypeAsync(ticket);
            await TypeAsync(secret);
        }

        /// <summary>Types a text on the open TextInputPage and validates it.</summary>
        public static async Task TypeAsync(string text)
        {
            var input = await WaitForViewModelAsync<TextInputPage, TextInputPageViewModel>();
            await OnMainAsync(() =>
            {
                input.Text = text;
                input.ValidateCommand.Execute();
            });
            await WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext != input);
        }

        /// <summary>
        /// The camera's part on the open ScanCodePage: once it scans, each text is handed from the camera's
        /// own thread, one frame after another.
        /// </summary>
        public static async Task ScanAsync(params string[] texts)
        {
            var scanner = (await WaitForPageAsync<ScanCodePage>()).FindByName<ZXing.Net.Mobile.Forms.ZXingScannerView>("ZXingScannerView");
            await WaitUntilAsync(() => scanner.IsScanning);
            await Task.Run(() =>
            {
                foreach (var text in texts)
                    scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
            });
        }

        // Clue EMPREINTE typed in the analysis tab, its choice "Interroger le majordome" picked, both dialogs closed.
        public static async Task FindFootprintsAsync(GameScenePageViewModel scene)
        {
            await OnMainAsync(() => scene.AnalysisScreenViewModel.ManualInputCommand.Execute());
            await TypeAsync("EMPREINTE");
            await CloseClueDialogAsync("Interroger le majordome");
            await CloseClueDialogAsync();
            await WaitUntilAsync(() => scene.SceneCompletionPercent == 33);
        }

        public static async Task<CommonDialogPageViewModel> CloseClueDialogAsync(string choice = null)
        {
            var dialog = await WaitForViewModelAsync<CommonDialogPage, CommonDialogPageViewModel>();
            await OnMainAsync(() =>
            {
                if (choice != null)
                    dialog.SelectChoiceCommand.Execute(dialog.Choices.Single(c => c.Content.Name == choice));
                dialog.ValidateCommand.Execute();
            });
            await WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext != dialog);
            return dialog;
        }

        /// <summary>The sample from ticket T-0001 with its progress cleared by the detail page's reset.</summary>
        public static async Task<InvestigationDetailPageViewModel> OpenFreshSampleAsync()
        {
            var detail = await OpenInstalledSampleAsync();
            await OnMainAsync(() => detail.ResetCommand.Execute());
            await AnswerNextDialogAsync("OK");
            return detail;
        }

        /// <summary>Opens the sample investigation from ticket T-0001, installed (installing it if needed).</summary>
        public static async Task<InvestigationDetailPageViewModel> OpenInstalledSampleAsync()
        {
            await ResetAsync();
            await TypeTicketAsync("T-0001", "4821");
            var detail = await WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            await WaitUntilAsync(() => detail.IsInstalled != null);
            if (detail.IsInstalled == false)
                await OnMainAsync(() => detail.InstallInvestigationCommand.Execute());
            await WaitUntilAsync(() => detail.IsInstalled == true && detail.Chapters != null);
            return detail;
        }

        public static async Task WaitUntilAsync(Func<bool> condition)
        {
            var until = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Condition not met in time.");
                await Task.Delay(20);
            }
        }

        // The app starts its server without waiting (OnStart/OnResume), so a client tries again for a while.
        public static async Task<ClientWebSocket> ConnectWebAppAsync()
        {
            for (var until = DateTime.UtcNow + Timeout; ; await Task.Delay(50))
            {
                var socket = new ClientWebSocket();
                try
                {
                    await socket.ConnectAsync(new Uri("ws://127.0.0.1:59002/ws"), CancellationToken.None);
                    return socket;
                }
                catch (WebSocketException) when (DateTime.UtcNow < until)
                {
                    socket.Dispose();
                }
            }
        }

        public static async Task<JObject> ReceiveJsonAsync(ClientWebSocket socket)
        {
            using var timeout = new CancellationTokenSource(Timeout);
            var buffer = new byte[65536];
            var text = new StringBuilder();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            return JObject.Parse(text.ToString());
        }

        /// <summary>Back to the home page with no dialog left open, as after a fresh start.</summary>
        public static async Task ResetAsync()
        {
            await EnsureStartedAsync();
            foreach (var dialog in HostScreen.PendingDialogs)
                dialog.Answer(null);
            var result = await OnMainAsync(() => Resolve<INavigationService>().NavigateAsync("/NavigationPage/MainPage"));
            Assert.True(result.Success, result.Exception?.ToString());
            await WaitForPageAsync<MainPage>();
            // Leaving a scene this way skips its page's teardown: stop its clocks and broadcast as the back arrow does.
            await OnMainAsync(() =>
            {
                Resolve<Mobile.Forms.Services.GameLogic.IGameService>().PauseScene();
                Resolve<Mobile.Forms.Services.Multiplayer.MultiplayerServer>().Stop();
            });
        }
    }
}
