using Tormenex.Manager.Game;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Xunit;

namespace Tormenex.Tests
{
    public class GameRulesTests
    {
        [Fact]
        public void ClueAndObjectTypesAreFoundByIdAndAnUnknownIdThrows()
        {
            Assert.Same(InvestigationClueType.Geolocalized, InvestigationClueType.GetById("geolocalized"));
            Assert.Throws<InvalidOperationException>(() => InvestigationClueType.GetById("unknown"));
            Assert.Throws<InvalidOperationException>(() => UnlockableInvestigationObjectType.GetById("Digit"));
        }
    }
}
