/*
 * Person entry with an id, a name and two matching flags; the attribute makes its setters raise
 * PropertyChanged notifications.
 */
using PropertyChanged;
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    [AddINotifyPropertyChangedInterface]
    public class PersonListItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsMatched { get; set; }

        public bool IsMatchingOperationHighlighted { get; set; }
    }
}
