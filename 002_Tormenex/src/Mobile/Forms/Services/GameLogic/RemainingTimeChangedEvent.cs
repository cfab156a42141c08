/*
 * Prism event whose payload is the remaining time as a TimeSpan.
 */
using System;
using Prism.Events;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class RemainingTimeChangedEvent : PubSubEvent<TimeSpan>
    {
    }
}
