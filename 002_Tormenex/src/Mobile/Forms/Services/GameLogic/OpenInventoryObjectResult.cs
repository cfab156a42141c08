/*
 * Result of opening an inventory object: the dialog's title, message, optional image or video file
 * ids and image height, plus a locked flag.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class OpenInventoryObjectResult
    {
        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public Guid? DialogImageFileId { get; set; }

        public int DialogImageHeight { get; set; }

        public bool IsLocked { get; set; }

        public Guid? DialogVideoFileId { get; set; }
    }
}
