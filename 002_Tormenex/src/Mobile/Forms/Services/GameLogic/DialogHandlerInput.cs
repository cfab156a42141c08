/*
 * Bundles what a dialog step needs about one found item: relevance, already-found, log-entry and
 * success flags, the dialog's title, message and optional image or video file ids, the clue and
 * object definitions, any clue choices, and whether the object is locked.
 */
using System;
using System.Collections.Generic;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class DialogHandlerInput
    {
        public Guid Id { get; set; }

        public bool IsRelevant { get; set; }

        public bool AlreadyFound { get; set; }

        public bool RequiresLogEntry { get; set; }

        public bool Success { get; set; }

        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public Guid? DialogImageFileId { get; set; }

        public Guid? DialogVideoFileId { get; set; }        

        public InvestigationClueJsonDto Clue { get; set; }

        public InvestigationObjectJsonDto Object { get; set; }

        public List<InvestigationClueChoiceJsonDto> Choices { get; set; }

        public bool IsObjectLocked { get; set; }
    }
}
