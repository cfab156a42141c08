/*
 * Request to join a session, carrying a code and tagged with the join request type.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class JoinSessionRequestMessage : MessageBase
{
    public string Code { get; set; }

    public JoinSessionRequestMessage()
    {
        Type = MessageType.JoinSessionRequest.Id;
    }
}
