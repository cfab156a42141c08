/*
 * JSON shape for a named body-part aspect that lists, by Guid, the body parts it applies to.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(BodyPartAspect))]
    public class BodyPartAspectJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public List<Guid> ApplicableBodyParts { get; set; }
    }
}
