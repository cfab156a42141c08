using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    /// <summary>
    /// One person, which clues, objects and questions refer to by its Id.
    /// </summary>
    [AutoMap(typeof(InvestigationPerson))]
    public class InvestigationPersonJsonDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public string LogEntriesName { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// A person known only anonymously: listed on the anonymous side of the people matching.
        /// </summary>
        public bool IsAnonymous { get; set; }
        public Guid? PhotoFileId { get; set; }
    }
}
