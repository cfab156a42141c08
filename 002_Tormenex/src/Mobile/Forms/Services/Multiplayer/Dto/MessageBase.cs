/*
 * Root of every multiplayer message; Type holds a MessageType Id.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class MessageBase
{
    public string Type { get; set; }
}
