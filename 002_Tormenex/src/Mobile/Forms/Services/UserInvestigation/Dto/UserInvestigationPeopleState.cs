/*
 * Tracks the ids of discovered people and the anonymous-to-identified matchings made. Both lists
 * start empty at construction, so callers can add to either without null checks.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationPeopleState 
    {
        public UserInvestigationPeopleState()
        {
            DiscoveredPeople = new System.Collections.Generic.List<Guid>();
            Matchings = new System.Collections.Generic.List<PeopleMatchingState>();
        }

        public System.Collections.Generic.List<Guid> DiscoveredPeople { get; set; }

        public System.Collections.Generic.List<PeopleMatchingState> Matchings { get; set; }
    }
}
