/*
 * End-to-end xUnit tests of the multiplayer flow, driven through the shared AppHost harness. In
 * the first test the host enters the hall and its progress goes out over UDP, and a
 * MultiplayerClient built on a second GameService mirrors that progress. In the second the scene
 * HUD shows one join QR code per address. In the third the join screen scans a host URL into a
 * guest web view, which listens while shown and receives the package folder. EnterHallAsHostAsync
 * first checks that the machine's only non-loopback IPv4 address is the namespace's, so any test
 * that plays host fails before it can broadcast elsewhere. BroadcastPortIsFree and
 * CaptureBroadcastTargetsAsync look at the broadcast port from outside the app: one by trying to
 * bind it, the other by sniffing raw frames on a background task until its token is cancelled.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tormenex.Mobile.Forms;
using Tormenex.Mobile.Forms.Services.EmbedIO;
using Tormenex.Mobile.Forms.Services.EmbedIO.Tasks;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.Multiplayer;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Tormenex.Tests
{
    /// <summary>
    /// Issue 12: the host broadcasts its team's progress while it plays a scene and shows its join QR codes;
    /// a guest joins the host's web app and its game mirrors the host's progress. The tests run inside
    /// netns.sh's namespace, whose only non-loopback IPv4 address is 10.213.0.1/24.
    /// </summary>
    public class MultiplayerTests
    {
        /// <summary>
        /// The one non-loopback IPv4 address the tests accept; the expected join URLs are built on
        /// it with the web app port 59002.
        /// </summary>
        const string NamespaceAddress = "10.213.0.1";
        const string NamespaceBroadcast = "10.213.0.255";
        /// <summary>
        /// UDP port the broadcasts are expected on; the capture filters on it as destination port,
        /// and BroadcastPortIsFree probes it by binding.
        /// </summary>
        const int BroadcastPort = 59099;

        [Fact]
        public async Task HostSceneBroadcastsItsProgressOnlyInsideTheNamespaceAndAGuestGameMirrorsIt()
        {
            // One token stops both the frame capture and the guest's listen loop once the mirror
            // has been checked.
            using var stop = new CancellationTokenSource();
            // The capture starts before the host enters the scene so the first broadcasts are
            // seen; the task is awaited only after stop is cancelled, since it loops until then.
            var targets = CaptureBroadcastTargetsAsync(stop.Token);
            var scene = await EnterHallAsHostAsync();

            // Resolved by concrete type; the NotSame check confirms it is a different instance
            // from the host's IGameService, so matching state later can only have come through the
            // broadcast.
            var guestGame = AppHost.Resolve<GameService>();
            var hostGame = AppHost.Resolve<IGameService>();
            Assert.NotSame(hostGame, guestGame);
            using var web = await AppHost.ConnectWebAppAsync();
            var guest = new MultiplayerClient(AppHost.Resolve<IExceptionTracker>(),
                AppHost.Resolve<GameLogicWebSocketModule>(), guestGame, AppHost.Resolve<StartSceneTask>());
            // The message callback does nothing: the test only inspects the guest's game state and
            // the web app's pushes.
            var listening = guest.Listen((message, type, origin) => { }, stop.Token);
            try
            {
                // Once the guest has loaded the host's state it refreshes the web app (StartSceneTask).
                while ((string)(await AppHost.ReceiveJsonAsync(web))["o"] != "LogChanged") { }
                var scenes = await guestGame.GetInvestigationScenes();
                // The host has begun the hall, so the guest's first card must already show it in
                // progress.
                Assert.Equal("Enquête en cours", scenes.First().Scenes.First().StateText);
                // Comparing the serialised lists checks every chapter and scene, not only the
                // first card.
                Assert.Equal(JsonConvert.SerializeObject(await hostGame.GetInvestigationScenes()), JsonConvert.SerializeObject(scenes));
            }
            finally
            {
                // In finally so the capture task and the listen loop end even when an assertion
                // above throws.
                stop.Cancel();
            }

            var sent = await targets;
            // At least one broadcast must have gone out, and every destination seen, sent or
            // received, must be the namespace broadcast address.
            Assert.NotEmpty(sent);
            Assert.All(sent, target => Assert.Equal(NamespaceBroadcast, target.ToString()));
            await LeaveSceneAsync(scene);
        }

        [Fact]
        public async Task SceneHudOpensOneJoinQrPerLocalAddressPointingAtTheHostGuestView()
        {
            var scene = await EnterHallAsHostAsync();
            // OnMainAsync runs the command on the UI thread, where navigation takes place.
            await AppHost.OnMainAsync(() => scene.OpenMultiplayerServerInfoPageCommand.Execute());
            var page = await AppHost.WaitForPageAsync<MultiplayerServerInfoPage>();

            // The backend base URL is URL-encoded because it travels as a query value inside the
            // join URL.
            var backend = HttpUtility.UrlEncode(Constants.Backend.ApiBaseUrl);
            var url = $"http://{NamespaceAddress}:59002/_resources/reactjs/index.html?backendApiBaseUrl={backend}&packageFormatVersion=4#/guestView";
            // Walks the page's whole logical tree, so QR views nested inside layouts are found;
            // with one local address exactly one code is expected.
            var codes = Descendants(page).OfType<ZXingBarcodeImageView>().Select(qr => qr.BarcodeValue);
            Assert.Equal(new[] { url }, codes);

            await AppHost.OnMainAsync(() => ((MultiplayerServerInfoPageViewModel)page.BindingContext).CloseCommand.Execute());
            await AppHost.WaitForPageAsync<GameScenePage>();
            await LeaveSceneAsync(scene);
        }

        [Fact]
        public async Task JoiningScansTheHostQrOpensItsWebAppListensWhileShownPushesTheHostLogAndHandsThePackageFolder()
        {
            // The host finds the footprints in the hall, then keeps broadcasting its state (the one app here plays both parts).
            var played = await EnterHallAsHostAsync();
            // Finding the footprints gives the host a non-empty log that the guest side must later
            // receive.
            await AppHost.FindFootprintsAsync(played);
            var hostLog = await AppHost.Resolve<IGameService>().GetLogEntries();
            Assert.NotEmpty(hostLog);
            await LeaveSceneAsync(played);
            var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            // The server is started by hand because the scene that ran it has been left.
            var server = AppHost.Resolve<MultiplayerServer>();
            server.Start();
            using var ws = await AppHost.ConnectWebAppAsync();
            // Before joining, binding the port succeeds, so no client is listening yet.
            Assert.True(BroadcastPortIsFree());
            await AppHost.OnMainAsync(() => detail.JoinGameSessionCommand.Execute());
            var scan = await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>();
            Assert.Equal("Scannez le QR-Code de l'hôte", scan.Title);
            // The host join scan offers no manual input, unlike begin-code scans.
            Assert.True(scan.ManualInputDisabled);

            // Unlike the HUD's QR this URL has no backendApiBaseUrl; the web view must load the
            // scanned text unchanged.
            var host = $"http://{NamespaceAddress}:59002/_resources/reactjs/index.html?packageFormatVersion=4#/guestView";
            await AppHost.ScanAsync(host);
            var page = await AppHost.WaitForPageAsync<GuestGameSessionPage>();
            var web = page.FindByName<WebView>("WebView");
            Assert.Equal(host, Assert.IsType<UrlWebViewSource>(web.Source).Url);
            // While the page is shown its client listens for the host's broadcasts and the local /ws pushes their log.
            Assert.False(BroadcastPortIsFree());
            JObject push;
            // push is kept outside the loop so its payload d can be compared with the host log.
            while ((string)(push = await AppHost.ReceiveJsonAsync(ws))["o"] != "LogChanged") { }
            // Formatting.None gives the same compact text as JsonConvert's default, so the two
            // strings compare equal.
            Assert.Equal(JsonConvert.SerializeObject(hostLog), push["d"].ToString(Formatting.None));
            // Stopped before the web view checks so no further pushes interfere.
            server.Stop();

            var scripts = new List<string>();
            var controller = (IWebViewController)web;
            // Records every script the page asks the web view to run; the handler answers each
            // with the text null.
            controller.EvaluateJavaScriptRequested += script =>
            {
                scripts.Add(script);
                return Task.FromResult("null");
            };
            var loading = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = host }, host);
            var ready = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "tormenex://ready");
            await AppHost.OnMainAsync(() =>
            {
                controller.SendNavigating(loading);
                controller.SendNavigating(ready);
            });
            Assert.False(loading.Cancel);
            Assert.True(ready.Cancel);
            var folder = AppHost.Resolve<InvestigationDataStore>().GetInvestigationLocalPackagesDirectory();
            // JavaScriptStringEncode escapes quotes and backslashes in the path so it fits inside
            // the single-quoted argument.
            var handed = $"window.onInvestigationAssetsDirectoryPathReceived('{HttpUtility.JavaScriptStringEncode(folder)}')";
            Assert.Equal(new[] { handed }, scripts);

            await AppHost.OnMainAsync(() => ((GuestGameSessionPageViewModel)page.BindingContext).NavigateBackCommand.Execute());
            await AppHost.WaitForPageAsync<InvestigationDetailPage>();
            // Leaving the page must release the port; polling allows the client to stop after the
            // navigation completes.
            await AppHost.WaitUntilAsync(BroadcastPortIsFree);
        }

        // Refuses to run outside the test namespace (nothing may be broadcast elsewhere), then enters the
        // first scene of the sample with fresh progress, as the host player does.
        static async Task<GameScenePageViewModel> EnterHallAsHostAsync()
        {
            // Every unicast IPv4 address on every interface, loopback excluded; the test fails
            // here unless the namespace address is the only one.
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(itf => itf.GetIPProperties().UnicastAddresses).Select(info => info.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            Assert.Equal(new[] { NamespaceAddress }, addresses.Select(a => a.ToString()));

            // Fresh progress, so the hall card can be begun with its begin code HALL-IN.
            var detail = await AppHost.OpenFreshSampleAsync();
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(detail.Chapters.First().Scenes.First()));
            await AppHost.ScanAsync("HALL-IN");
            return await AppHost.WaitForViewModelAsync<GameScenePage, GameScenePageViewModel>();
        }

        /// <summary>
        /// Navigating back from the scene ends on the investigation detail page, the state each
        /// test returns to.
        /// </summary>
        static async Task LeaveSceneAsync(GameScenePageViewModel scene)
        {
            await AppHost.OnMainAsync(() => scene.NavigateBackCommand.Execute());
            await AppHost.WaitForPageAsync<InvestigationDetailPage>();
        }

        /// <summary>
        /// Binding a UdpClient to the port succeeds only when no other socket holds it; the probe
        /// socket is disposed at once so it does not block the app.
        /// </summary>
        static bool BroadcastPortIsFree()
        {
            try
            {
                new UdpClient(BroadcastPort).Dispose();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        // The destination of every UDP datagram to the broadcast port seen on any interface of the
        // namespace, sent or received (a packet socket sees each frame, both ways), until cancelled.
        static Task<List<IPAddress>> CaptureBroadcastTargetsAsync(CancellationToken ct)
        {
            // A Linux packet socket receiving every Ethernet protocol on every interface; the 200
            // ms timeout lets the loop recheck the token on a quiet link instead of blocking.
            var socket = new Socket(AddressFamily.Packet, SocketType.Raw, (ProtocolType)0x0300); // ETH_P_ALL
            socket.ReceiveTimeout = 200;
            return Task.Run(() =>
            {
                using var _ = socket;
                var seen = new List<IPAddress>();
                // One reusable 64 KiB buffer; each Receive overwrites it with the next frame.
                var frame = new byte[65536];
                while (!ct.IsCancellationRequested)
                {
                    int length;
                    // A receive timeout raises SocketException, and continue goes back to the
                    // token check.
                    try { length = socket.Receive(frame); }
                    catch (SocketException) { continue; }
                    // The Ethernet header is 14 bytes, so the IPv4 header begins at offset 14.
                    const int ip = 14;
                    // The low nibble of the first IPv4 byte is the header length in 32-bit words:
                    // with no options it is 5, so udp = 14 + 5 × 4 = 34.
                    var udp = ip + (frame[ip] & 0xF) * 4;
                    // Keeps the frame only if it holds a full 8-byte UDP header, its EtherType at
                    // bytes 12–13 is 0x0800 (IPv4), its IP protocol is 17 (UDP), and the
                    // big-endian destination port at udp+2 is BroadcastPort; with udp = 34 the
                    // frame must be at least 42 bytes, and the address added is the IPv4
                    // destination, 16 bytes into the IP header.
                    if (length >= udp + 8 && frame[12] == 0x08 && frame[13] == 0 && frame[ip + 9] == 17
                        && (frame[udp + 2] << 8 | frame[udp + 3]) == BroadcastPort)
                        seen.Add(new IPAddress(frame.AsSpan(ip + 16, 4)));
                }
                return seen;
            });
        }

        /// <summary>
        /// Pre-order list of every logical descendant, each child before its own descendants.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));
    }
}
