/*
 * Holds two person lists, anonymous and identified; the constructor starts both empty, so callers
 * can add to them without null checks.
 */
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class PeopleMatchings
    {
        public List<PersonListItem> AnonymousPeople { get; set; }

        public List<PersonListItem> IdentifiedPeople { get; set; }

        public PeopleMatchings()
        {
            AnonymousPeople = new List<PersonListItem>();
            IdentifiedPeople = new List<PersonListItem>();
        }
    }
}
