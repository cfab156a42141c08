/*
 * Links an anonymous person id to an identified one, with the time of the match.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class PeopleMatchingState
    {
        public Guid AnonymousId { get; set; }
        public Guid IdentifiedId { get; set; }
        public DateTimeOffset MatchingDateTime { get; set; }
    }
}
