/*
 * JSON shape for a location-based clue: an optional latitude, longitude and radius, each a
 * nullable decimal, and a TriggerOnExit flag.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(GeolocalizedInvestigationClue))]
    public class GeolocalizedInvestigationClueJsonDto : EntityDto<Guid>
    {
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Radius { get; set; }
        public bool TriggerOnExit { get; set; }
    }
}
