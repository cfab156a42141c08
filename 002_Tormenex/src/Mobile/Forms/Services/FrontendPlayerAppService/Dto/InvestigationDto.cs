/*
 * Investigation summary as listed by GetAvailableInvestigations: id, name, status text, optional
 * team size limit, normal and reduced prices, the cutoff date for the reduced price, summary text
 * and optional photo file id.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class InvestigationDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public int? MaxPlayersPerTeam { get; set; }

        public decimal? NormalPrice { get; set; }

        public decimal? ReducedPrice { get; set; }

        public DateTimeOffset? ReducedPriceMaximumDate { get; set; }

        public string Summary { get; set; }

        public Guid? PhotoFileId { get; set; }
    }
}
