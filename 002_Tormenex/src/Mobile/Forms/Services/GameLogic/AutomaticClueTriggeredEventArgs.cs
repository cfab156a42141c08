/*
 * Payload for the automatic clue event: the clue definition that triggered it, plus a callback
 * that takes a bool.
 */
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class AutomaticClueTriggeredEventArgs
    {
        public InvestigationClueJsonDto Clue { get; set; }

        public Action<bool> Handled { get; set; }
    }
}
