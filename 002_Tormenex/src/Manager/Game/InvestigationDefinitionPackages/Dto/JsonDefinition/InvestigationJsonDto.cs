/*
 * Root of an investigation definition. It nests chapters, which nest scenes, clues and choices. It
 * also holds top-level lists of body parts, aspects, people, objects and log entries, kinds that
 * the nested DTOs name only by Guid.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(Investigation))]
    public class InvestigationJsonDto : EntityDto<Guid>
    {
        public Guid InvestigationDefinitionPackageId { get; set; }
        public string Name { get; set; }
        public Guid? PhotoFileId { get; set; }
        
        public List<BodyPartJsonDto> BodyParts { get; set; }
        public List<BodyPartAspectJsonDto> BodyPartAspects { get; set; }
        public List<InvestigationPersonJsonDto> People { get; set; }
        public List<InvestigationObjectJsonDto> Objects { get; set; }
        public List<InvestigationLogEntryJsonDto> LogEntries { get; set; }
        public List<InvestigationChapterJsonDto> Chapters { get; set; }
    }
}
