/*
 * Metadata of an investigation's definition package: its id, version number and format version, an
 * optional file id and the id of the investigation it belongs to.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class InvestigationDefinitionPackageDto
    {
        public Guid Id { get; set; }

        public int VersionNumber { get; set; }

        public int PackageFormatVersion { get; set; }

        public Guid? FileId { get; set; }

        public Guid InvestigationId { get; set; }
    }
}
