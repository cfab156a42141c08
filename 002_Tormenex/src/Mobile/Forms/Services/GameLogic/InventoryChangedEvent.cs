/*
 * Prism event with no payload, used to signal that the inventory changed.
 */
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class InventoryChangedEvent : PubSubEvent
    {
    }
}
