/*
 * Drives the app through the shared test host to check two flows. Ticket entry rejects an unknown
 * code with a French error dialog and opens the matching investigation for a known one, which also
 * records the team name. The sample package is uninstalled, then reinstalled while a
 * property-change listener records the install stages in order. The reinstalled package must list
 * two chapters and report package version 1 in the data store.
 */
using Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xunit;

namespace Tormenex.Tests
{
    public class TicketTests
    {
        [Fact]
        public async Task TypedTicketOpensItsInvestigationAndAWrongOneIsRefused()
        {
            // Resetting first keeps an earlier test's authentication or navigation from deciding
            // what this ticket entry shows.
            await AppHost.ResetAsync();
            await AppHost.TypeTicketAsync("T-0001", "0000");
            var refusal = await AppHost.NextDialogAsync();
            Assert.Equal("Erreur", refusal.Title);
            Assert.StartsWith("Votre billet n'a pas été reconnu", refusal.Message);
            // The dialog must be answered before the next ticket can be typed, because it blocks
            // the page.
            refusal.Answer("OK");

            // Same ticket with a different code; success is shown by the detail page getting its
            // view model, not by a dialog.
            await AppHost.TypeTicketAsync("T-0001", "4821");
            var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            Assert.Equal(Guid.Parse("10000000-0000-0000-0000-000000000001"), detail.Investigation.Id);
            Assert.Equal("Les Limiers", AppHost.Resolve<TeamPlayerAuthentication>().AuthInfo.TeamName);
        }

        [Fact]
        public async Task InstallingTheSamplePackageListsItsChaptersAndKeepsItsVersion()
        {
            // Uninstalled first, so that it installs whatever ran before.
            var detail = await AppHost.OpenInstalledSampleAsync();
            await AppHost.OnMainAsync(() => detail.UninstallCommand.Execute());
            await AppHost.AnswerNextDialogAsync("OK");
            Assert.False(detail.IsInstalled);

            // The page is busy installing and its progress rises above 0 before it shows the chapters.
            var seen = new List<string>();
            // The handler records only the first matching condition per event, so installing,
            // progress and chapters entries keep the order they were raised in.
            detail.PropertyChanged += (sender, e) =>
            {
                // Events may be raised off the test's thread, so this lock and the one around the
                // assertions guard the shared list.
                lock (seen)
                {
                    if (e.PropertyName == nameof(detail.IsInstalling) && detail.IsInstalling)
                        seen.Add("installing");
                    else if (e.PropertyName == nameof(detail.InstallProgress) && detail.InstallProgress > 0)
                        seen.Add("progress");
                    else if (e.PropertyName == nameof(detail.Chapters))
                        seen.Add("chapters");
                }
            };
            await AppHost.OnMainAsync(() => detail.InstallInvestigationCommand.Execute());
            await AppHost.WaitUntilAsync(() => detail.IsInstalled == true);
            lock (seen)
            {
                Assert.Equal("installing", seen[0]);
                // For seen = installing, progress, progress, chapters, progress is at 1 and
                // chapters at 3, so 1 lies in 1..2. A missing entry gives IndexOf -1, which fails.
                Assert.InRange(seen.IndexOf("progress"), 1, seen.IndexOf("chapters") - 1);
            }

            Assert.Equal(2, detail.Chapters.Count());
            var store = AppHost.Resolve<Tormenex.Mobile.Forms.Services.InvestigationDataStore.InvestigationDataStore>();
            // A version of 1 after the uninstall and reinstall shows the store still holds the
            // package version.
            Assert.Equal(1, await store.GetInvestigationPackageVersionNumber(detail.Investigation.Id));
        }
    }
}
