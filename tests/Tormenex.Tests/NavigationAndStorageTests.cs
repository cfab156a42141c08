using System.Reactive.Linq;
using Akavache;
using Rg.Plugins.Popup.Services;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tormenex.Tests
{
    public class NavigationAndStorageTests
    {
        [Fact]
        public async Task TextInputPopupReturnsTheTypedTextToThePageAwaitingItAndNullOnCancel()
        {
            await AppHost.ResetAsync();
            var main = await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>();
            await AppHost.OnMainAsync(() => main.StartGameCommand.Execute());
            await AppHost.AnswerNextDialogAsync("Saisie manuelle");

            var ticket = await AppHost.WaitForViewModelAsync<TextInputPage, TextInputPageViewModel>();
            Assert.Equal("Saisie N° de billet", ticket.Title);
            await AppHost.OnMainAsync(() =>
            {
                ticket.Text = "T-0001";
                ticket.ValidateCommand.Execute();
            });
            // MainPage only asks for the secret code once it has got a non-blank ticket number back.
            await AppHost.WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext is TextInputPageViewModel vm && vm != ticket);
            var secret = (TextInputPageViewModel)HostScreen.CurrentPage.BindingContext;
            Assert.Equal("Saisie code secret billet", secret.Title);

            await AppHost.OnMainAsync(() => secret.CancelCommand.Execute());
            Assert.Same(main, (await AppHost.WaitForPageAsync<MainPage>()).BindingContext);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task BackFromInvestigationDetailReturnsToTheSameMainPageWithItsInputAndPlaysTheVideo()
        {
            await AppHost.ResetAsync();
            var mainPage = await AppHost.WaitForPageAsync<MainPage>();
            var video = mainPage.FindByName<MediaElement>("MediaElement");
            var root = mainPage.FindByName<Grid>("Root");

            await AppHost.TypeTicketAsync("T-0001", "4821");
            var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            Assert.NotEqual(MediaElementState.Playing, video.CurrentState);
            Assert.DoesNotContain(video, root.Children);

            await AppHost.OnMainAsync(() => detail.NavigateBackCommand.Execute());
            Assert.Same(mainPage, await AppHost.WaitForPageAsync<MainPage>());
            await AppHost.WaitUntilAsync(() => video.CurrentState == MediaElementState.Playing);
            Assert.Same(video, root.Children[1]);
        }

        [Fact]
        public async Task SavedProgressOutlivesACacheRestartUntilResetAndMissingKeysReportNoError()
        {
            await AppHost.ResetAsync();
            var service = AppHost.Resolve<IUserInvestigationService>();
            var user = "storage-" + Guid.NewGuid().ToString("N");
            var investigationId = Guid.NewGuid();
            var begin = new DateTimeOffset(2024, 5, 1, 14, 30, 0, TimeSpan.FromHours(2));
            var entry = new LogEntryState { Id = Guid.NewGuid(), SceneId = Guid.NewGuid(), AddedDate = begin, OfferedToUser = true };
            var state = new UserInvestigationState { Id = Guid.NewGuid(), UserId = user, InvestigationId = investigationId, BeginDate = begin };
            state.Log.Entries.Add(entry);

            var errors = await CaptureStandardErrorAsync(async () =>
            {
                await service.Save(state);
                Registrations.Start(Xamarin.Essentials.AppInfo.PackageName);
                var read = await service.GetUserInvestigationState(user, investigationId);
                Assert.Equal(state.Id, read.Id);
                Assert.Equal(begin, read.BeginDate);
                Assert.Equal(begin.Offset, read.BeginDate.Value.Offset);
                Assert.Equal(entry.Id, Assert.Single(read.Log.Entries).Id);

                await service.Reset(user, investigationId);
                Registrations.Start(Xamarin.Essentials.AppInfo.PackageName);
                Assert.Null(await service.GetUserInvestigationState(user, investigationId));

                var authentication = AppHost.Resolve<UserAuthentication>();
                await authentication.Logout();
                Registrations.Start(Xamarin.Essentials.AppInfo.PackageName);
                await authentication.LoadUserProfile();
                Assert.Null(authentication.UserInfo);
            });
            // The tracker names the member that reported; a missing key is not an error.
            Assert.DoesNotContain("MemberName = GetUserInvestigationState", errors);
            Assert.DoesNotContain("MemberName = LoadUserProfile", errors);
            Assert.DoesNotContain("MemberName = Save", errors);
        }

        [Fact]
        public async Task AdminKeyTypedOnTheHiddenPromptIsStoredAndSentOnCatalogueAndPackageRequests()
        {
            const string key = "0f8fad5b-d9cb-469f-a165-70867728950e";
            await AppHost.ResetAsync();
            var main = await AppHost.WaitForViewModelAsync<MainPage, MainPageViewModel>();
            await TypeAdminKeyAsync(main, key);
            await AppHost.WaitUntilAsync(() => StoredAdminKey() == key);
            await TypeAdminKeyAsync(main, null);   // Cancel keeps the stored key

            var log = new StringWriter();
            var previousLog = AppHost.Server.Log;
            AppHost.Server.Log = TextWriter.Synchronized(log);
            try
            {
                await AppHost.OpenInstalledSampleAsync();
                await AppHost.WaitUntilAsync(() =>
                    Sent(log, "getAvailableInvestigations?adminApiKey=" + key)
                    && Sent(log, "getLatestInvestigationPackage?") && Sent(log, "&adminApiKey=" + key));
            }
            finally
            {
                AppHost.Server.Log = previousLog;
            }

            await AppHost.ResetAsync();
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

        static string StoredAdminKey() => BlobCache.Secure.GetObject<string>("AdminApiKey").Wait();

        static bool Sent(StringWriter log, string text) => log.ToString().Contains(text, StringComparison.OrdinalIgnoreCase);

        static async Task<string> CaptureStandardErrorAsync(Func<Task> action)
        {
            var previous = Console.Error;
            var captured = new StringWriter();
            Console.SetError(TextWriter.Synchronized(captured));
            try
            {
                await action();
            }
            finally
            {
                Console.SetError(previous);
            }
            return captured.ToString();
        }
    }
}
