/*
 * Pairs an investigation id with a package format version for a latest-package lookup.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class GetLatestInvestigationPackageInput
    {
        public Guid InvestigationId { get; set; }

        public int PackageFormatVersion { get; set; }
    }
}
