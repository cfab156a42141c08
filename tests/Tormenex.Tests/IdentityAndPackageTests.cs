/*
 * End-to-end tests that drive the app's pages and view models through AppHost. Each test starts
 * from a reset app or from the installed sample investigation. It executes commands on the UI
 * thread through OnMainAsync, answers the dialogs that follow, and then asserts on the current
 * page, the view model state, and the files or request bodies recorded by the test server. The
 * tests cover sign-in and sign-out, opening an investigation from a scanned ticket while the home
 * video stops and resumes, the scene map, resetting and saving progress, and package update and
 * uninstall. Tests that edit the server's data files or an environment variable restore them in
 * finally blocks, so later tests see the original data.
 */
using Newtonsoft.Json.Linq;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Tormenex.Tests
{
    public class IdentityAndPackageTests
    {
        /// <summary>
        /// Team player id carried by the ticket below and found in the server's tickets file; the
        /// reset test replaces it in that file to make the player unknown.
        /// </summary>
        const string AliceId = "7e000000-0000-0000-0000-000000000001";
        /// <summary>
        /// JSON payload a scanned ticket yields; the scan test derives a second player's ticket
        /// from it by swapping the id and the first name.
        /// </summary>
        const string AliceTicketQr = "{\"teamPlayerId\":\"" + AliceId + "\",\"investigationId\":\"10000000-0000-0000-0000-000000000001\",\"investigationName\":\"L'affaire du manoir\",\"investigationTitle\":\"L'affaire du manoir\",\"playerName\":\"Alice\",\"playerSurname\":\"Martin\",\"teamName\":\"Les Limiers\"}";
        /// <summary>
        /// Id of the sample investigation named in the ticket, compared with the opened detail page
        /// and used to query the installed package version.
        /// </summary>
        static readonly Guid SampleId = Guid.Parse("10000000-0000-0000-0000-000000000001");

        [Fact]
        public async Task SigningInOnLoginPageClosesItWithTheProfileAndTheProfileSheetSignsOut()
        {
            // A session left signed in by an earlier test is logged out first, so that the profile
            // button leads to the login page rather than to the profile sheet.
            await AppHost.ResetAsync();
            var main = await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>();
            var account = main.UserAuthentication;
            if (account.UserInfo != null)
                await account.Logout();

            await AppHost.OnMainAsync(() => main.ProfileButtonClickCommand.Execute());
            var login = await AppHost.WaitForViewModelAsync<LoginPage, LoginPageViewModel>();
            await AppHost.OnMainAsync(() =>
            {
                login.Username = "alice@tormenex.test";
                // A password of a single space must keep the authenticate command disabled.
                login.Password = " ";
            });
            Assert.False(login.AuthenticateCommand.CanExecute());
            await AppHost.OnMainAsync(() =>
            {
                login.Password = "wrong";
                login.AuthenticateCommand.Execute();
            });
            // A wrong password brings an error dialog, answered with OK; the user stays signed out
            // and the login page stays current.
            var refusal = await AppHost.AnswerNextDialogAsync("OK");
            Assert.Equal("Erreur lors de la connexion (mauvais e-mail / mot de passe ?)", refusal.Message);
            Assert.Null(account.UserInfo);
            Assert.Same(login, HostScreen.CurrentPage.BindingContext);

            await AppHost.OnMainAsync(() =>
            {
                login.Password = "Limier2024!";
                login.AuthenticateCommand.Execute();
            });
            // With the right password the login page closes back to the main page, and the full
            // name joins first name and surname with a space.
            await AppHost.WaitForPageAsync<MainPage>();
            Assert.Equal("Alice Martin", account.UserFullName);

            // Once signed in, the same profile button opens the profile sheet instead of the login
            // page. Choosing the sign-out entry clears UserInfo, which is polled because it may
            // change after the dialog closes.
            await AppHost.OnMainAsync(() => main.ProfileButtonClickCommand.Execute());
            var sheet = await AppHost.AnswerNextDialogAsync("Déconnexion");
            Assert.Equal("Mon profil", sheet.Title);
            await AppHost.WaitUntilAsync(() => account.UserInfo == null);
        }

        [Fact]
        public async Task ScannedTicketOpensItsInvestigationOnceAndTheHomeVideoFollowsThePage()
        {
            await AppHost.ResetAsync();
            var mainPage = await AppHost.WaitForPageAsync<MainPage>();
            var main = (MainPageViewModel)mainPage.BindingContext;
            // The video and the Root grid are looked up by name so the test can see the video
            // leave the layout while another page covers the home page.
            var video = mainPage.FindByName<MediaElement>("MediaElement");
            var root = mainPage.FindByName<Grid>("Root");

            // Start game first asks how to enter; choosing the ticket scan opens the scan page.
            await AppHost.OnMainAsync(() => main.StartGameCommand.Execute());
            await AppHost.AnswerNextDialogAsync("Scan billet");
            var scan = await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>();
            Assert.Equal("Scannez votre billet", scan.Title);
            // A second, different ticket is scanned right after the first; only the first one may
            // open an investigation and sign its player in.
            var other = AliceTicketQr.Replace(AliceId, "7e000000-0000-0000-0000-000000000002").Replace("Alice", "Bruno");
            await AppHost.ScanAsync(AliceTicketQr, other);

            var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            Assert.Equal(SampleId, detail.Investigation.Id);
            // The delay leaves time for the second scan to push a page of its own; the detail page
            // must still be current afterwards.
            await Task.Delay(300);
            Assert.Same(detail, HostScreen.CurrentPage.BindingContext);
            Assert.Equal("Alice", AppHost.Resolve<TeamPlayerAuthentication>().AuthInfo.PlayerName);
            // While the detail page is shown, the video is not playing and is no longer a child of
            // the grid.
            Assert.NotEqual(MediaElementState.Playing, video.CurrentState);
            Assert.DoesNotContain(video, root.Children);

            // Back returns to the same home page, its video put back in place and playing.
            await AppHost.OnMainAsync(() => detail.NavigateBackCommand.Execute());
            Assert.Same(mainPage, await AppHost.WaitForPageAsync<MainPage>());
            await AppHost.WaitUntilAsync(() => video.CurrentState == MediaElementState.Playing);
            // The video must be restored at index 1 of the grid's children, not merely present.
            Assert.Same(video, root.Children[1]);

            await AppHost.OnMainAsync(() => main.StartGameCommand.Execute());
            await AppHost.AnswerNextDialogAsync("Scan billet");
            var cancelled = await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>();
            // Reopening the scan page stops the video and detaches it again; cancelling returns to
            // the same main view model and the video plays again.
            Assert.Equal(MediaElementState.Stopped, video.CurrentState);
            Assert.DoesNotContain(video, root.Children);
            await AppHost.OnMainAsync(() => cancelled.CancelCommand.Execute());
            await AppHost.WaitUntilAsync(() => video.CurrentState == MediaElementState.Playing);
            Assert.Same(main, HostScreen.CurrentPage.BindingContext);
        }

        [Fact]
        public async Task SceneMapShowsTheScenePinThenReachesThePlayersPosition()
        {
            var detail = await AppHost.OpenInstalledSampleAsync();
            // The first scene, in chapter order, that has a latitude is the one whose pin and
            // region are checked.
            var hall = detail.Chapters.SelectMany(o => o.Scenes).First(o => o.Latitude != null);
            // The test supplies the player's position through this variable; the earlier value,
            // even if unset, is kept so that the finally block can restore it.
            var previous = Environment.GetEnvironmentVariable("TORMENEX_POSITION");
            Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.86,2.34");
            try
            {
                await AppHost.OnMainAsync(() => detail.OpenSceneMapPositionCommand.Execute(hall));
                var page = await AppHost.WaitForPageAsync<ScenePositionMapPage>();
                var map = page.FindByName<Map>("Map");
                // The expected region is centred on the scene, with a radius equal to the
                // scene-to-player distance, about 0.97 km here. The wait therefore ends once the
                // radius has narrowed below 4 km.
                var scene = new Position(48.8566, 2.3522);
                var distance = Distance.BetweenPositions(scene, new Position(48.86, 2.34)).Kilometers;
                await AppHost.WaitUntilAsync(() => map.VisibleRegion != null && map.VisibleRegion.Radius.Kilometers < 4);

                var pin = Assert.Single(map.Pins);
                Assert.Equal("Le hall", pin.Label);
                Assert.Equal(scene, pin.Position);
                Assert.Equal(scene, map.VisibleRegion.Center);
                // Precision 2 compares the radius with the computed distance to two decimal
                // places.
                Assert.Equal(distance, map.VisibleRegion.Radius.Kilometers, 2);

                // Closing the map returns to the detail page of the investigation.
                await AppHost.OnMainAsync(() => ((ScenePositionMapPageViewModel)page.BindingContext).CloseCommand.Execute());
                await AppHost.WaitForPageAsync<InvestigationDetailPage>();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", previous);
            }
        }

        [Fact]
        public async Task ResetClearsProgressSendingReportsSavedAndAnUnknownTeamPlayerIsRefused()
        {
            var detail = await AppHost.OpenInstalledSampleAsync();
            // Reset is confirmed by a dialog; with no game under way, sending results answers with
            // a "no game in progress" title.
            await AppHost.OnMainAsync(() => detail.ResetCommand.Execute());
            Assert.Equal("Reset OK", (await AppHost.AnswerNextDialogAsync("OK")).Message);
            Assert.Equal("Aucune partie en cours", (await SendResultsAsync(detail)).Title);

            var hall = detail.Chapters.First().Scenes.First();
            // Selecting the first scene and scanning its entry code starts the scene. Leaving the
            // scene page then sends results without being asked, which is detected by the server's
            // result count growing and the saving flag clearing.
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(hall));
            await AppHost.ScanAsync("HALL-IN");
            var scene = await AppHost.WaitForViewModelAsync<GameScenePage, GameScenePageViewModel>();
            var sent = AppHost.Server.GameResults.Count;
            await AppHost.OnMainAsync(() => scene.NavigateBackCommand.Execute());
            await AppHost.WaitUntilAsync(() => AppHost.Server.GameResults.Count > sent && !detail.IsSavingGameResults);

            // An explicit send then succeeds. The last body posted holds the team player id,
            // matched on a case-insensitive key, and a json string whose first scene state has a
            // begin date.
            var saved = await SendResultsAsync(detail);
            Assert.Equal("Votre progression a bien été sauvegardée", saved.Message);
            var body = AppHost.Server.GameResults.Last();
            Assert.Equal(AliceId, (string)body.GetValue("teamPlayerId", StringComparison.OrdinalIgnoreCase));
            var state = JObject.Parse((string)body.GetValue("json", StringComparison.OrdinalIgnoreCase));
            Assert.NotNull((DateTimeOffset?)state["sceneStates"][0]["beginDate"]);

            // Replacing the player's id in the server's tickets file makes the player unknown to
            // the server; the original text is written back in finally.
            var tickets = Path.Combine(AppHost.Server.DataDir, "tickets.json");
            var original = File.ReadAllText(tickets);
            try
            {
                File.WriteAllText(tickets, original.Replace(AliceId, Guid.NewGuid().ToString()));
                var refusal = await SendResultsAsync(detail);
                Assert.Equal("Votre compte joueur n'a pas été validé", refusal.Message);
                // After the refusal the saving flag clears and no further dialog is left waiting.
                await AppHost.WaitUntilAsync(() => !detail.IsSavingGameResults);
                Assert.Empty(HostScreen.PendingDialogs);
            }
            finally
            {
                File.WriteAllText(tickets, original);
            }
        }

        [Fact]
        public async Task AHigherServerVersionIsOfferedAndInstalledAndUninstallRemovesThePackages()
        {
            var detail = await AppHost.OpenInstalledSampleAsync();
            var store = AppHost.Resolve<InvestigationDataStore>();
            var catalogue = Path.Combine(AppHost.Server.DataDir, "investigations.json");
            var original = File.ReadAllText(catalogue);
            try
            {
                // Raising versionNumber from 1 to 2 in the server catalogue makes the installed
                // package outdated; the text replacement relies on the exact spacing of that JSON.
                File.WriteAllText(catalogue, original.Replace("\"versionNumber\": 1", "\"versionNumber\": 2"));
                await AppHost.OnMainAsync(() => detail.NavigateBackCommand.Execute());
                // Going back and typing the ticket's identifier and password enters the
                // investigation again, which offers the update first.
                await AppHost.TypeTicketAsync("T-0001", "4821");
                var update = await AppHost.AnswerNextDialogAsync("Mettre à jour");
                Assert.Equal("Nouvelle version disponible", update.Title);
                detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
                // Installation ends asynchronously, so the wait polls the stored version number,
                // blocking on Result, together with the installed flag.
                await AppHost.WaitUntilAsync(() => store.GetInvestigationPackageVersionNumber(SampleId).Result == 2 && detail.IsInstalled == true);

                // Another investigation installed beside it stays.
                var other = Path.Combine(store.GetInvestigationLocalPackagesDirectory(), Guid.NewGuid().ToString());
                File.WriteAllText(other, "{}");
                // A package file next to its .version file, under a fresh id, gives the uninstall
                // something it must leave alone.
                File.WriteAllText(other + ".version", "1");
                await AppHost.OnMainAsync(() => detail.UninstallCommand.Execute());
                Assert.Equal("Désinstallation OK", (await AppHost.AnswerNextDialogAsync("OK")).Message);
                Assert.False(detail.IsInstalled);
                // After uninstall the store answers -1 for the sample's version, while the other
                // package and its version file remain. Installing is offered again.
                Assert.Equal(-1, await store.GetInvestigationPackageVersionNumber(SampleId));
                Assert.True(File.Exists(other) && File.Exists(other + ".version"));
                Assert.True(detail.InstallInvestigationCommand.CanExecute());
            }
            finally
            {
                File.WriteAllText(catalogue, original);
            }
        }

        /// <summary>
        /// Waits until sending is allowed again, since an earlier send may still be running. It
        /// then sends and answers the resulting dialog with OK, returning that dialog so the caller
        /// can check its title or message.
        /// </summary>
        static async Task<HostDialog> SendResultsAsync(InvestigationDetailPageViewModel detail)
        {
            await AppHost.WaitUntilAsync(() => detail.SendResultsCommand.CanExecute());
            await AppHost.OnMainAsync(() => detail.SendResultsCommand.Execute());
            return await AppHost.AnswerNextDialogAsync("OK");
        }
    }
}
