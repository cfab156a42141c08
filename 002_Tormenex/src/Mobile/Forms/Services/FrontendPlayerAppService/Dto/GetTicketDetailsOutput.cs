/*
 * Result of a ticket lookup: an Invalid flag plus the team player, investigation and player
 * details. The id fields are nullable, so a result can carry no team player id or investigation
 * id.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class GetTicketDetailsOutput
    {
        public bool Invalid { get; set; }

        public Guid? TeamPlayerId { get; set; }

        public Guid? InvestigationId { get; set; }

        public string InvestigationName { get; set; }

        public string InvestigationTitle { get; set; }

        public string PlayerName { get; set; }

        public string PlayerSurname { get; set; }

        public string TeamName { get; set; }
    }
}
