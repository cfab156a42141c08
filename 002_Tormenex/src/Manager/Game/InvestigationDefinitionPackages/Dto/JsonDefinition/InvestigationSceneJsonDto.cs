/*
 * JSON shape for a scene: order, duration, begin and end scan codes, an optional position and an
 * on/off switch for each analysis mode. Clues and questions nest as full DTOs, making the scene
 * the parent of both trees.
 */
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationScene))]
    public class InvestigationSceneJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public TimeSpan Duration { get; set; }
        public string BeginScanCode { get; set; }
        public string EndScanCode { get; set; }
        public bool ExcludeFromCalendar { get; set; }
        /// <summary>
        /// Latitude and Longitude are separate nullable decimals, so either one can be absent on
        /// its own.
        /// </summary>
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public bool BodyAnalysisEnabled { get; set; }
        public bool NfcAnalysisEnabled { get; set; }
        public bool QrCodeAnalysisEnabled { get; set; }
        public bool ManualInputAnalysisEnabled { get; set; }
        public bool FlashlightAnalysisEnabled { get; set; }
        public Guid? AnalysisWebContentFileId { get; set; }
        public Guid? PhotoFileId { get; set; }

        public List<InvestigationClueJsonDto> Clues { get; set; }
        public List<InvestigationSceneQuestionJsonDto> Questions { get; set; }
    }
}
