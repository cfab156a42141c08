/*
 * Prism pub-sub event that announces an automatically triggered clue, together with its callback
 * arguments.
 */
using Prism.Events;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class AutomaticClueTriggeredEvent : PubSubEvent<AutomaticClueTriggeredEventArgs>
    {
    }
}
