/*
 * Broadcast that carries one log list item together with the GUID of the scene it belongs to.
 */
using Tormenex.Mobile.Forms.Services.GameLogic;

namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class LogEntryBroadcastMessage : BroadcastMessage
{
    public LogEntryListItem LogEntry { get; set; }

    public Guid SceneId { get; set; }

    public LogEntryBroadcastMessage()
    {
        Type = MessageType.LogEntryBroadcast.Id;
    }
}
