/*
 * Ticket identifier and password, which GetTicketDetails URL-encodes into its query string.
 */
namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class GetTicketDetailsInput
    {
        public string TicketIdentifier { get; set; }
        public string TicketPassword { get; set; }
    }
}
