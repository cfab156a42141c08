/*
 * Request body that names an investigation by Id; Online asks for a remote refresh first.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic.Dto
{
    public class GetInvestigationInput
    {
        public Guid Id { get; set; }

        public bool Online { get; set; }
    }
}
