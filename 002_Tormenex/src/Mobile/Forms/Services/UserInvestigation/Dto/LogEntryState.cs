/*
 * Holds one investigation log entry: its id, owning scene, time added and whether it was offered
 * to the user.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class LogEntryState
    {
        public Guid Id { get; set; }

        public Guid SceneId { get; set; }

        public DateTimeOffset AddedDate { get; set; }

        public bool OfferedToUser { get; set; }
    }
}
