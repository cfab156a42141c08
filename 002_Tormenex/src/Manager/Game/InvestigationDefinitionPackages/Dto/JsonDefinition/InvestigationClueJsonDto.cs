/*
 * JSON shape for a clue inside a scene. Type is a free string, and each clue kind has its own
 * nullable sub-DTO property. Nothing in this class ties the string to which sub-DTO is filled.
 * Choices nest as full DTOs, while log entries, objects, people and required log entries are held
 * only as Guids. RequiredLogEntryMessage sits alongside the required list.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationClue))]
    public class InvestigationClueJsonDto : EntityDto<Guid>
    {
        public string Identifier { get; set; }
        public int Order { get; set; }
        public string Type { get; set; }
        public string DialogTitle { get; set;  }
        public string DialogMessage { get; set; }
        public Guid? DialogImageFileId { get; set; }
        public Guid? DialogVideoFileId { get; set; }
        public int? DialogImageHeight { get; set; }

        public AutomaticInvestigationClueJsonDto AutomaticInvestigationClue { get; set; }
        public ScannableCodeInvestigationClueJsonDto ScannableCodeInvestigationClue { get; set; }
        public BodyPartAnalyzableClueJsonDto BodyPartAnalyzableClue { get; set; }
        public GeolocalizedInvestigationClueJsonDto GeolocalizedInvestigationClue { get; set; }

        public List<Guid> LogEntries { get; set; }
        public List<Guid> Objects { get; set; }
        public List<Guid> People { get; set; }
        public List<InvestigationClueChoiceJsonDto> Choices { get; set; }
        public List<Guid> RequiredLogEntries { get; set; }
        public string RequiredLogEntryMessage { get; set; }
    }
}
