/*
 * JSON shape for a scene question: identifier, text and order. The people and log entries it
 * requires are given by Guid, and its answers nest as full DTOs.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationSceneQuestion))]
    public class InvestigationSceneQuestionJsonDto : EntityDto<Guid>
    {
        public string Identifier { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }

        public List<Guid> RequiredPeople { get; set; }
        public List<Guid> RequiredLogEntries { get; set; }

        public List<InvestigationSceneQuestionAnswerJsonDto> Answers { get; set; }
    }
}
