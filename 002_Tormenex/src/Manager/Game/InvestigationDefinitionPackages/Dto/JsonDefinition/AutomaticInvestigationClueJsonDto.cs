/*
 * JSON shape for an automatic clue: a time span, and a flag for triggering when the required log
 * entries are not found.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(AutomaticInvestigationClue))]
    public class AutomaticInvestigationClueJsonDto : EntityDto<Guid>
    {
        public TimeSpan Time { get; set; }
        public bool TriggerIfRequiredLogEntriesNotFound { get; set; }
    }
}
