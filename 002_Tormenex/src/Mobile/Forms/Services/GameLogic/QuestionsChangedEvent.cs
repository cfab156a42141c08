/*
 * Prism event with no payload, used to signal that the questions changed.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class QuestionsChangedEvent : PubSubEvent
    {
    }
}
