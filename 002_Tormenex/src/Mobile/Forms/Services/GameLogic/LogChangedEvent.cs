/*
 * Prism event with no payload, used to signal that the log changed.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class LogChangedEvent : PubSubEvent
    {
    }
}
