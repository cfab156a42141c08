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
            await AppHost.ResetAsync();
            await AppHost.TypeTicketAsync("T-0001", "0000");
            var refusal = await AppHost.NextDialogAsync();
            Assert.Equal("Erreur", refusal.Title);
            Assert.StartsWith("Votre billet n'a pas été reconnu", refusal.Message);
            refusal.Answer("OK");

            await AppHost.TypeTicketAsync("T-0001", "4821");
            var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            Assert.Equal(Guid.Parse("10000000-0000-0000-0000-000000000001"), detail.Investigation.Id);
            Assert.Equal("Les Limiers", AppHost.Resolve<TeamPlayerAuthentication>().AuthInfo.TeamName);
        }

        [Fact]
        public async Task InstallingTheSamplePackageListsItsChaptersAndKeepsItsVersion()
        {
            var detail = await AppHost.OpenInstalledSampleAsync();

            Assert.Equal(2, detail.Chapters.Count());
            var store = AppHost.Resolve<Tormenex.Mobile.Forms.Services.InvestigationDataStore.InvestigationDataStore>();
            Assert.Equal(1, await store.GetInvestigationPackageVersionNumber(detail.Investigation.Id));
        }
    }
}
