/*
 * Prism event that carries a scene completion percentage as an int.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneCompletionPercentChangedEvent : PubSubEvent<int>
    {
    }
}
