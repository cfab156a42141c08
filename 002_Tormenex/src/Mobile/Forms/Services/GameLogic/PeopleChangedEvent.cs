/*
 * Prism event with no payload, used to signal that the people data changed.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class PeopleChangedEvent : PubSubEvent
    {
    }
}
