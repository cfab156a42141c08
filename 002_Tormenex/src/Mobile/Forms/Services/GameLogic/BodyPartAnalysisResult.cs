/*
 * Result of a body part analysis: relevance and already-analysed flags, plus the dialog's title,
 * message, optional image or video file ids and image height.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class BodyPartAnalysisResult
    {
        public bool IsRelevant { get; set; }

        public bool AlreadyAnalyzed { get; set; }

        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public Guid? DialogImageFileId { get; set; }

        public Guid? DialogVideoFileId { get; set; }

        public int DialogImageHeight { get; set; }
    }
}
