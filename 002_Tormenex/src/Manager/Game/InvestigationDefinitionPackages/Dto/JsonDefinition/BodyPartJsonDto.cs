/*
 * JSON shape for a named body part; a null parent id leaves it with no parent part.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(BodyPart))]
    public class BodyPartJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public Guid? ParentBodyPartId { get; set; }
    }
}
