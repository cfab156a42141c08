/*
 * Result of scanning a clue: relevance, already-scanned, log-entry and success flags, the dialog's
 * title, message, optional image or video file ids and image height, and any choices offered for
 * the clue.
 */
using System;
using System.Collections.Generic;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class ScanClueResult
    {
        public bool IsRelevant { get; set; }

        public bool AlreadyScanned { get; set; }

        public bool RequiresLogEntry { get; set; }

        public bool Success { get; set; }

        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public Guid? DialogImageFileId { get; set; }

        public Guid? DialogVideoFileId { get; set; }

        public int DialogImageHeight { get; set; }

        public List<InvestigationClueChoiceJsonDto> Choices { get; set; }
    }
}
