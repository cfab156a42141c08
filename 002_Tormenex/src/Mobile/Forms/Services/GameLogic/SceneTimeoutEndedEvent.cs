/*
 * Prism event that signals the end of a scene timeout and carries a callback in its payload.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneTimeoutEndedEvent : PubSubEvent<SceneTimeoutEndedEventArgs>
    {
    }
}
