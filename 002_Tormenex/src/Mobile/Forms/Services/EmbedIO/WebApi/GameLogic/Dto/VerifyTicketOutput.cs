/*
 * Ticket check result sent to the front end. It is either parsed from QR JSON or filled from
 * remote ticket details; a blank request leaves the ids null.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic.Dto
{
    public class VerifyTicketOutput
    {
        public Guid? TeamPlayerId { get; set; }
        
        public Guid? InvestigationId { get; set; }
    
        public string InvestigationName { get; set; }
        public string InvestigationTitle { get; set; }
        
        public string PlayerName { get; set; }

        public string PlayerSurname { get; set; }
        
        public string TeamName { get; set; }

        public bool Invalid { get; set; }
    }
}
