/*
 * JSON shape for an investigation object, plus a closed set of object kinds. The object DTO
 * carries its kind as a string, its dialog content, an optional unlockable sub-DTO and Guid lists
 * of log entries, people and required log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(InvestigationObject))]
    public class InvestigationObjectJsonDto : EntityDto<Guid>
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public Guid? DialogImageFileId { get; set; }
        public Guid? DialogVideoFileId { get; set; }
        public int? DialogImageHeight { get; set; }
        public string RequiredLogEntryMessage { get; set; }

        public UnlockableInvestigationObjectJsonDto UnlockableInvestigationObject { get; set; }
        
        public List<Guid> LogEntries { get; set; }
        public List<Guid> People { get; set; }
        public List<Guid> RequiredLogEntries { get; set; }
    }

    public class InvestigationObjectType
    {
        public static readonly InvestigationObjectType Plain
            = new InvestigationObjectType { Id = "plain" };

        public static readonly InvestigationObjectType Unlockable
            = new InvestigationObjectType { Id = "unlockable" };

        /// <summary>
        /// Keep after Plain and Unlockable. Static initializers run top to bottom, so moving this
        /// up would fill the array with nulls.
        /// </summary>
        private static readonly InvestigationObjectType[] All = new[] {
            Plain, Unlockable
        };

        public static InvestigationObjectType GetById(string id)
        {
            // Case-sensitive exact match: GetById("plain") returns Plain, while "Plain" or null
            // throws from First.
            return All.First(o => o.Id == id);
        }

        public string Id { get; set; }

        private InvestigationObjectType()
        {
        }
    }
}
