/*
 * Reply to a join request that reports success as a single flag.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class JoinSessionResponseMessage : MessageBase
{
    public bool Success { get; set; }

    public JoinSessionResponseMessage()
    {
        Type = MessageType.JoinSessionResponse.Id;
    }
}
