/*
 * Body posted by SendGameResults: the investigation, the package id used for the game, an optional
 * team player id and the results as a JSON string.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class SendGameResultsInput
    {
        public Guid InvestigationId { get; set; }

        public string Json { get; set; }

        public Guid InvestigationDefinitionPackageId { get; set; }

        public Guid? TeamPlayerId { get; set; }
    }
}
