/*
 * Reply to a log-entries request: a wrong-code flag, or the log entries grouped by scene, tagged
 * with the response type.
 */
using Tormenex.Mobile.Forms.Services.GameLogic;

namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class GetLogEntriesResponseMessage : MessageBase
{
    public bool WrongCode { get; set; }

    public List<LogSceneGroup> LogEntries { get; set; }

    public GetLogEntriesResponseMessage()
    {
        Type = MessageType.GetLogEntriesResponse.Id;
    }
}
