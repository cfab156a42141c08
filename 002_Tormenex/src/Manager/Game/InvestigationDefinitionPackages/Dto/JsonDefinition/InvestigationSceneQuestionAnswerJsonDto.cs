/*
 * JSON shape for one answer to a scene question: its text and an Order integer.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationSceneQuestionAnswer))]
    public class InvestigationSceneQuestionAnswerJsonDto : EntityDto<Guid>
    {
        public string Text { get; set; }
        public int Order { get; set; }
    }
}
