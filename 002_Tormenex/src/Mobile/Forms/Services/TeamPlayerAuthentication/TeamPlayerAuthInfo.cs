/*
 * Team player and investigation identity, filled from JSON by
 * TeamPlayerAuthentication.Authenticate; the multiplayer server reads its names and IDs.
 */
namespace Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;

public class TeamPlayerAuthInfo
{
    public Guid TeamPlayerId { get; set; }

    public Guid InvestigationId { get; set; }

    public string InvestigationName { get; set; }

    public string InvestigationTitle { get; set; }

    public string PlayerName { get; set; }

    public string PlayerSurname { get; set; }

    public string TeamName { get; set; }
}
