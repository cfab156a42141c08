/*
 * JSON shape for a log entry: a Num integer, a title, a message and optional image and video file
 * Guids. Other DTOs list log entries by Guid.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationLogEntry))]
    public class InvestigationLogEntryJsonDto : EntityDto<Guid>
    {
        public int Num { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public Guid? ImageFileId { get; set; }
        public Guid? VideoFileId { get; set; }
    }
}
