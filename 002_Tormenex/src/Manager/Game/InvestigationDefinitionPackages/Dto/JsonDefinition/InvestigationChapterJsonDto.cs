/*
 * JSON shape for a chapter: name, summary and an Order integer. Its scenes nest as full DTOs
 * rather than Guids, so a chapter carries its whole scene tree.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationChapter))]
    public class InvestigationChapterJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public string Summary { get; set; }
        public int Order { get; set; }

        public List<InvestigationSceneJsonDto> Scenes { get; set; }
    }
}
