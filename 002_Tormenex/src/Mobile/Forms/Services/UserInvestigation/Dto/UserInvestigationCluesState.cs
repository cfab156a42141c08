/*
 * Holds the ids of found clues; the constructor starts the list empty so callers can add to it
 * without a null check.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationCluesState 
    {
        public UserInvestigationCluesState()
        {
            FoundClues = new System.Collections.Generic.List<Guid>();
        }

        public System.Collections.Generic.List<Guid> FoundClues { get; set; }
    }
}
