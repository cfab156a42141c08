/*
 * JSON shape for one choice offered on a clue. It carries dialog content, with image and video
 * given as optional file Guids and an optional image height, plus the Guid of its clue. Log
 * entries, objects and people appear only as Guid lists, not as nested objects.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationClueChoice))]
    public class InvestigationClueChoiceJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public Guid? DialogImageFileId { get; set; }
        public Guid? DialogVideoFileId { get; set; }
        public int? DialogImageHeight { get; set; }

        public Guid InvestigationClueId { get; set; }
        public List<Guid> LogEntries { get; set; }
        public List<Guid> Objects { get; set; }
        public List<Guid> People { get; set; }
    }
}
