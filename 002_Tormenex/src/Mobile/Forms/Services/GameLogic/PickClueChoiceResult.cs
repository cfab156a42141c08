/*
 * Result of picking a clue choice: an already-found flag, plus the dialog's title, message,
 * optional image or video file ids and image height.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class PickClueChoiceResult
    {
        public bool AlreadyFound { get; set; }
        
        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public Guid? DialogImageFileId { get; set; }

        public Guid? DialogVideoFileId { get; set; }

        public int DialogImageHeight { get; set; }
    }
}
