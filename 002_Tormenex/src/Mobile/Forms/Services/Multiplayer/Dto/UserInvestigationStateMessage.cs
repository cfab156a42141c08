/*
 * Broadcast that carries a full user investigation state; MultiplayerServer sends it every cycle
 * and MultiplayerClient loads it.
 */
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;

namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class UserInvestigationStateMessage : BroadcastMessage
{
    public UserInvestigationState UserInvestigationState { get; set; }

    public UserInvestigationStateMessage()
    {
        Type = MessageType.UserInvestigationState.Id;
    }
}
