/*
 * Payload for the scene timeout event: a single callback that takes a bool.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneTimeoutEndedEventArgs
    {
        public Action<bool> Handled { get; set; }
    }
}
