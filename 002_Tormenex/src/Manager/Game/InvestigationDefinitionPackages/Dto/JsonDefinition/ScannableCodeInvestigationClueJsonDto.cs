/*
 * JSON shape for a scannable-code clue, holding only its code string.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(ScannableCodeInvestigationClue))]
    public class ScannableCodeInvestigationClueJsonDto : EntityDto<Guid>
    {
        public string ScanCode { get; set; }
    }
}
