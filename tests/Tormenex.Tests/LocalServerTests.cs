/*
 * Tests of the local HTTP and WebSocket server as a client calls it. A shared HttpClient posts
 * JSON to the game logic endpoints, and PostAsync parses the reply only on 200, so callers get a
 * status plus a body or null. InvokeAsync wraps the generic invoke endpoint, which calls a named
 * method on a named service with the given parameters. The tests cover ticket verification, the
 * catalogue refresh, pushes over the WebSocket, stopping and restarting with the activity
 * lifecycle, static and app data files with their host and origin limits, and failures that leave
 * the server running.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace Tormenex.Tests
{
    /// <summary>The app's local HTTP server (port 59002) as the web app uses it, while the app is in the foreground.</summary>
    public class LocalServerTests
    {
        const string BaseUrl = "http://127.0.0.1:59002";
        const string SampleId = "10000000-0000-0000-0000-000000000001";
        /// <summary>
        /// The same ticket payload as the UI tests; verifyTicket is expected to echo its ids and
        /// names back.
        /// </summary>
        const string TicketQr = "{\"teamPlayerId\":\"7e000000-0000-0000-0000-000000000001\",\"investigationId\":\"10000000-0000-0000-0000-000000000001\",\"investigationName\":\"L'affaire du manoir\",\"investigationTitle\":\"L'affaire du manoir\",\"playerName\":\"Alice\",\"playerSurname\":\"Martin\",\"teamName\":\"Les Limiers\"}";

        /// <summary>
        /// One client shared by all tests, with the timeout AppHost uses.
        /// </summary>
        static readonly HttpClient s_http = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = AppHost.Timeout };

        static async Task<(HttpStatusCode Status, JToken Body)> PostAsync(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await s_http.PostAsync(path, content);
            var text = await response.Content.ReadAsStringAsync();
            // Replies other than 200 give a null body, so tests that check only the status do not
            // fail on text that is not JSON.
            var json = response.StatusCode == HttpStatusCode.OK ? JToken.Parse(text) : null;
            return (response.StatusCode, json);
        }

        /// <summary>
        /// The three values are posted under these property names. Because of params, each
        /// argument, including null, becomes one element of the parameters array.
        /// </summary>
        static Task<(HttpStatusCode Status, JToken Body)> InvokeAsync(string service, string method, params object[] parameters)
            => PostAsync("/api/gameLogic/invoke", new { service, method, parameters });

        [Fact]
        public async Task VerifyTicketAnswersDetailsFromQrDataOrTicketAndInvalidOtherwise()
        {
            await AppHost.ResetAsync();

            // A ticket's QR JSON is answered with its details and invalid false; text that is not
            // a ticket gives invalid true.
            var qr = (await PostAsync("/api/gameLogic/verifyTicket", new { qrCodeData = TicketQr })).Body;
            Assert.Equal("7e000000-0000-0000-0000-000000000001", (string)qr["teamPlayerId"]);
            Assert.Equal(SampleId, (string)qr["investigationId"]);
            Assert.Equal("Alice", (string)qr["playerName"]);
            Assert.Equal("Les Limiers", (string)qr["teamName"]);
            Assert.False((bool)qr["invalid"]);

            var unreadable = (await PostAsync("/api/gameLogic/verifyTicket", new { qrCodeData = "not a ticket" })).Body;
            Assert.True((bool)unreadable["invalid"]);

            // A typed identifier and password select the matching ticket; the same identifier with
            // a wrong password is invalid.
            var typed = (await PostAsync("/api/gameLogic/verifyTicket", new { ticketIdentifier = "T-0002", ticketPassword = "7356" })).Body;
            Assert.False((bool)typed["invalid"]);
            Assert.Equal("7e000000-0000-0000-0000-000000000002", (string)typed["teamPlayerId"]);
            Assert.Equal("Petit", (string)typed["playerSurname"]);

            var wrong = (await PostAsync("/api/gameLogic/verifyTicket", new { ticketIdentifier = "T-0002", ticketPassword = "0000" })).Body;
            Assert.True((bool)wrong["invalid"]);
        }

        [Fact]
        public async Task GetInvestigationOnlineRefreshesTheCatalogueFirst()
        {
            await AppHost.ResetAsync();
            // Once the local catalogue is deleted, the offline lookup answers null; online, the
            // catalogue is refreshed first and the sample is found. An unknown id answers null
            // even after that refresh.
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "investigations.json"));

            var offline = await PostAsync("/api/gameLogic/getInvestigation", new { id = SampleId, online = false });
            Assert.Equal(JTokenType.Null, offline.Body.Type);

            var online = (await PostAsync("/api/gameLogic/getInvestigation", new { id = SampleId, online = true })).Body;
            Assert.Equal(SampleId, (string)online["id"]);
            Assert.Equal(JTokenType.Null, (await PostAsync("/api/gameLogic/getInvestigation", new { id = Guid.NewGuid(), online = false })).Body.Type);
        }

        [Fact]
        public async Task WebSocketClientReceivesInstallProgressAndLogPushesOfTasksInvokedOverHttp()
        {
            await AppHost.ResetAsync();
            using var socket = await AppHost.ConnectWebAppAsync();

            // Invoking the install task answers 200 with a null body; progress then arrives as
            // pushes whose o names the event and d carries the value.
            var (status, body) = await InvokeAsync("installInvestigationPackageTask", "Execute", SampleId);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(JTokenType.Null, body.Type);
            var progress = new List<decimal>();
            // Pushes are read until one reaches 1, and the sequence must never decrease, for
            // example 0.25, 0.5, 1.
            while (progress.Count == 0 || progress[^1] < 1)
            {
                var message = await AppHost.ReceiveJsonAsync(socket);
                Assert.Equal("InvestigationPackageInstallationProgress", (string)message["o"]);
                progress.Add((decimal)message["d"]);
            }
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.True((bool)(await PostAsync("/api/gameLogic/getInvestigationLocalInstallationState", new { id = SampleId })).Body);

            // After loading the investigation for a player, invoking the log handler directly
            // produces a LogChanged push whose data is an array.
            await InvokeAsync("gameService", "LoadInvestigation", SampleId, "7e000000-0000-0000-0000-000000000001", "Alice Martin", "Les Limiers");
            await InvokeAsync("startSceneTask", "GameService_LogChanged");
            var log = await AppHost.ReceiveJsonAsync(socket);
            Assert.Equal("LogChanged", (string)log["o"]);
            Assert.Equal(JTokenType.Array, log["d"].Type);
        }

        [Fact]
        public async Task ServerStopsWhileTheAppSleepsAndServesAgainWithItsWebSocketOnResume()
        {
            await AppHost.ResetAsync();
            using var before = await AppHost.ConnectWebAppAsync();

            // Pausing and stopping the activity shuts the server down: a plain GET can no longer
            // connect and the open socket errors.
            AppHost.Activity.PerformPause();
            AppHost.Activity.PerformStop();
            try
            {
                await Assert.ThrowsAsync<HttpRequestException>(() => s_http.GetAsync("/_resources/reactjs/index.html"));
                await Assert.ThrowsAsync<WebSocketException>(() => AppHost.ReceiveJsonAsync(before));

                // Another program takes the port meanwhile: coming back, the app reports that its server could not start.
                var errors = new StringWriter();
                // Standard error is captured into a writer and checked for HttpListenerException;
                // both the writer and the listener on the port are put back in finally.
                var stderr = Console.Error;
                var taken = new TcpListener(IPAddress.Any, 59002);
                taken.Start();
                Console.SetError(errors);
                try
                {
                    AppHost.Activity.PerformStart();
                    AppHost.Activity.PerformResume();
                    await AppHost.WaitUntilAsync(() => errors.ToString().Contains("HttpListenerException"));
                    // Pausing and stopping again lets the outer finally start and resume the app
                    // once the port is free.
                    AppHost.Activity.PerformPause();
                    AppHost.Activity.PerformStop();
                }
                finally
                {
                    Console.SetError(stderr);
                    taken.Stop();
                }
            }
            finally
            {
                // Whatever happened before, the activity is started and resumed so that later
                // tests find the server running.
                AppHost.Activity.PerformStart();
                AppHost.Activity.PerformResume();
            }

            // A new socket opened after resume receives the pushes of a task invoked over HTTP.
            using var after = await AppHost.ConnectWebAppAsync();
            await InvokeAsync("installInvestigationPackageTask", "Execute", SampleId);
            Assert.Equal("InvestigationPackageInstallationProgress", (string)(await AppHost.ReceiveJsonAsync(after))["o"]);
        }

        [Fact]
        public async Task EmbeddedWebAppPageAndAppDataFilesAreServed()
        {
            await AppHost.ResetAsync();

            // The embedded page is served as text/html and contains the app's root element; a
            // missing resource gives 404.
            using var page = await s_http.GetAsync("/_resources/reactjs/index.html");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            Assert.Contains("<div id=\"app\"></div>", await page.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await s_http.GetAsync("/_resources/reactjs/missing.html")).StatusCode);

            // A uniquely named file written to the app data directory comes back verbatim under
            // /_appData/ and is deleted at the end of the test.
            var name = "served-" + Guid.NewGuid().ToString("N") + ".json";
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, name), "{\"ok\":true}");
            Assert.Equal("{\"ok\":true}", await s_http.GetStringAsync("/_appData/" + name));

            // Another host gets the page but not the app data or the game logic API; nor does a page of another origin.
            using var lan = new HttpClient { BaseAddress = new Uri("http://10.213.0.1:59002"), Timeout = AppHost.Timeout };
            Assert.Equal(HttpStatusCode.OK, (await lan.GetAsync("/_resources/reactjs/index.html")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await lan.GetAsync("/_appData/" + name)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await lan.PostAsync("/api/gameLogic/verifyTicket", new StringContent("{}"))).StatusCode);
            // A request to the loopback address that carries a foreign Origin header is refused as
            // well.
            var foreign = new HttpRequestMessage(HttpMethod.Post, "/api/gameLogic/verifyTicket") { Content = new StringContent("{}") };
            foreign.Headers.Add("Origin", "https://pages.example");
            Assert.Equal(HttpStatusCode.Forbidden, (await s_http.SendAsync(foreign)).StatusCode);
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, name));
        }

        [Fact]
        public async Task FailingInvokeAnswers500AndTheServerGoesOn()
        {
            await AppHost.ResetAsync();

            // An unknown service or an unknown method answers 500, and a call made afterwards
            // still succeeds.
            Assert.Equal(HttpStatusCode.InternalServerError, (await InvokeAsync("noSuchService", "Execute")).Status);
            Assert.Equal(HttpStatusCode.InternalServerError, (await InvokeAsync("gameService", "noSuchMethod")).Status);

            var after = await InvokeAsync("investigationDataStore", "GetInvestigationLocalPackagesDirectory");
            Assert.Equal(HttpStatusCode.OK, after.Status);
            // The returned path must end in the investigationPackages directory followed by the
            // segment 4.
            Assert.EndsWith(Path.Combine("investigationPackages", "4"), (string)after.Body);
            // The method name in any case; a text parameter parsed into the Guid the method takes.
            var unknown = await InvokeAsync("investigationDataStore", "getInvestigationLocalInstallationState", Guid.NewGuid().ToString());
            Assert.Equal(JTokenType.Boolean, unknown.Body.Type);
            Assert.False((bool)unknown.Body);
            // A JSON object converted to the parameter's type; a null argument passed as null.
            var state = new { id = Guid.NewGuid(), userId = "invoked", investigationId = SampleId };
            Assert.Equal(HttpStatusCode.OK, (await InvokeAsync("userInvestigationService", "Save", state)).Status);
            Assert.Equal(state.id, (Guid)(await InvokeAsync("userInvestigationService", "GetUserInvestigationState", "invoked", SampleId)).Body["id"]);
            // Passing null as the user id yields a null state rather than an error.
            Assert.Equal(JTokenType.Null, (await InvokeAsync("userInvestigationService", "GetUserInvestigationState", null, SampleId)).Body.Type);
        }
    }
}
