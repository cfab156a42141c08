/*
 * Tests of the text-input popups, per-player saved progress and the hidden admin-key prompt, each
 * driving the app through AppHost and its view models on the UI thread. The ticket test follows
 * MainPage's flow. A typed ticket number opens a second popup for the secret code, and cancelling
 * that popup returns to MainPage with no popup left. The progress test checks that
 * IUserInvestigationService keeps one state per player id and sample, and that resets and missing
 * entries read as null instead of failing. The admin-key test captures the server log to see the
 * stored key sent on catalogue and package requests, then clears it with an empty answer.
 */
using System.Reactive.Linq;
using Akavache;
using Rg.Plugins.Popup.Services;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tormenex.Tests
{
    public class NavigationAndStorageTests
    {
        [Fact]
        public async Task TextInputPopupReturnsTheTypedTextToThePageAwaitingItAndNullOnCancel()
        {
            // ResetAsync brings the app back to MainPage, so the ticket flow starts from its first
            // popup.
            await AppHost.ResetAsync();
            var main = await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>();
            await AppHost.OnMainAsync(() => main.StartGameCommand.Execute());
            // Chooses manual entry over scanning the ticket.
            await AppHost.AnswerNextDialogAsync("Saisie manuelle");

            var ticket = await AppHost.WaitForViewModelAsync<TextInputPage, TextInputPageViewModel>();
            Assert.Equal("Saisie N° de billet", ticket.Title);
            await AppHost.OnMainAsync(() =>
            {
                // Text and validation are set in one UI-thread turn so the popup closes with this
                // value.
                ticket.Text = "T-0001";
                ticket.ValidateCommand.Execute();
            });
            // MainPage only asks for the secret code once it has got a non-blank ticket number back.
            await AppHost.WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext is TextInputPageViewModel vm && vm != ticket);
            var secret = (TextInputPageViewModel)HostScreen.CurrentPage.BindingContext;
            Assert.Equal("Saisie code secret billet", secret.Title);

            await AppHost.OnMainAsync(() => secret.CancelCommand.Execute());
            Assert.Same(main, (await AppHost.WaitForPageAsync<MainPage>()).BindingContext);
            // Cancelling must also pop the popup, or later tests would start with one still open.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task SavedProgressIsKeptByTeamPlayerUntilResetAndMissingKeysReportNoError()
        {
            // The checks below show that progress begun in the fresh sample run is stored under
            // alice, while bruno, reset first, has none.
            const string alice = "7e000000-0000-0000-0000-000000000001", bruno = "7e000000-0000-0000-0000-000000000002";
            var sample = Guid.Parse("10000000-0000-0000-0000-000000000001");
            // Progress is kept by team player: T-0001 begins the hall, T-0002 finds it still to begin.
            var detail = await AppHost.OpenFreshSampleAsync();
            var service = AppHost.Resolve<IUserInvestigationService>();
            // Reset first so no state for bruno can be left over from another test.
            await service.Reset(bruno, sample);
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(detail.Chapters.First().Scenes.First()));
            await AppHost.ScanAsync("HALL-IN");
            await AppHost.WaitForPageAsync<GameScenePage>();
            // Switching player: back to MainPage, then log in with the second ticket and its
            // secret code.
            await AppHost.ResetAsync();
            await AppHost.TypeTicketAsync("T-0002", "7356");
            detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            // The chapter list loads after the page appears, so it is polled for.
            await AppHost.WaitUntilAsync(() => detail.Chapters != null);
            Assert.Equal("Démarrer l'enquête", detail.Chapters.First().Scenes.First().StateText);
            // The second player never entered the hall, so nothing is stored for bruno and the
            // read gives null.
            Assert.Null(await service.GetUserInvestigationState(bruno, sample));
            Assert.NotNull((await service.GetUserInvestigationState(alice, sample)).SceneStates[0].BeginDate);

            // Reset removes the stored state altogether rather than emptying it.
            await service.Reset(alice, sample);
            Assert.Null(await service.GetUserInvestigationState(alice, sample));

            var authentication = AppHost.Resolve<UserAuthentication>();
            // After logout no profile is stored, and loading one leaves UserInfo null.
            await authentication.Logout();
            await authentication.LoadUserProfile();
            Assert.Null(authentication.UserInfo);
        }

        [Fact]
        public async Task AdminKeyTypedOnTheHiddenPromptIsStoredAndSentOnCatalogueAndPackageRequests()
        {
            const string key = "0f8fad5b-d9cb-469f-a165-70867728950e";
            await AppHost.ResetAsync();
            var main = await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>();
            // The secure-cache write may finish after the dialog closes, hence the wait.
            await TypeAdminKeyAsync(main, key);
            await AppHost.WaitUntilAsync(() => StoredAdminKey() == key);
            await TypeAdminKeyAsync(main, null);   // Cancel keeps the stored key

            var log = new StringWriter();
            // A synchronized writer because requests are logged from server threads while the test
            // reads the log; the previous writer is put back in finally.
            var previousLog = AppHost.Server.Log;
            AppHost.Server.Log = TextWriter.Synchronized(log);
            try
            {
                await AppHost.OpenInstalledSampleAsync();
                // The package request is checked in two parts because the key follows another
                // parameter there, while on the catalogue request it comes first.
                await AppHost.WaitUntilAsync(() =>
                    Sent(log, "getAvailableInvestigations?adminApiKey=" + key)
                    && Sent(log, "getLatestInvestigationPackage?") && Sent(log, "&adminApiKey=" + key));
            }
            finally
            {
                AppHost.Server.Log = previousLog;
            }

            await AppHost.ResetAsync();
            // An empty answer, unlike Cancel, replaces the stored key with an empty one.
            await TypeAdminKeyAsync(await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>(), "");
            await AppHost.WaitUntilAsync(() => StoredAdminKey() == "");
        }

        static async Task TypeAdminKeyAsync(MainPageViewModel main, string text)
        {
            await AppHost.OnMainAsync(() => main.AdminClickCommand.Execute());
            var prompt = await AppHost.NextDialogAsync();
            Assert.Equal(("prompt", "GUID", "Saisie du GUID"), (prompt.Kind, prompt.Title, prompt.Message));
            prompt.Answer(text);
        }

        /// <summary>
        /// Wait blocks on the observable that Akavache returns until the value is read.
        /// </summary>
        static string StoredAdminKey() => BlobCache.Secure.GetObject<string>("AdminApiKey").Wait();

        /// <summary>
        /// Case-insensitive, so the match does not depend on how the request URL is cased in the
        /// log.
        /// </summary>
        static bool Sent(StringWriter log, string text) => log.ToString().Contains(text, StringComparison.OrdinalIgnoreCase);
    }
}
