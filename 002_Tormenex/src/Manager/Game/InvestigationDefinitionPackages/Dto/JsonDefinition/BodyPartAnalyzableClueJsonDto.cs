/*
 * JSON shape for a body-analysis clue, pointing by Guid to one aspect and to a list of body parts.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(BodyPartAnalyzableClue))]
    public class BodyPartAnalyzableClueJsonDto : EntityDto<Guid>
    {
        public Guid BodyPartAspectId { get; set; }
        public List<Guid> BodyParts { get; set; }
    }
}
