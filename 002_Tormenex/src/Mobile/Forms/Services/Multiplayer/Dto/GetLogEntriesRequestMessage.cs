/*
 * Request message that carries a code and is tagged with the log-entries request type.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class GetLogEntriesRequestMessage: MessageBase
{
    public string Code { get; set; }

    public GetLogEntriesRequestMessage()
    {
        Type = MessageType.GetLogEntriesRequest.Id;
    }
}
