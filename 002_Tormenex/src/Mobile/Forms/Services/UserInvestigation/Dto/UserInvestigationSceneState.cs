/*
 * Holds progress for one scene: its id, optional begin and end times, and its own clue and
 * inventory state. The constructor creates both sub-states empty, so a new scene needs no null
 * checks before recording finds.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationSceneState 
    {
        public UserInvestigationSceneState()
        {
            Clues = new UserInvestigationCluesState();
            Inventory = new UserInvestigationInventoryState();
        }

        public Guid SceneId { get; set; }

        public DateTimeOffset? BeginDate { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public UserInvestigationCluesState Clues { get; set; }

        public UserInvestigationInventoryState Inventory { get; set; }
    }
}
