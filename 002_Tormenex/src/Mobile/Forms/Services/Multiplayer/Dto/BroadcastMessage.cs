/*
 * Wire message that carries its sender's display name and origin address.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class BroadcastMessage: MessageBase
{
    public string UserDisplayName { get; set; }

    public string Origin { get; set; }

    public BroadcastMessage()
    {
        Type = MessageType.Broadcast.Id;
    }
}
