/*
 * Ticket check request carrying either QR text, which is used first when present, or an identifier
 * and password pair.
 */
namespace Tormenex.Mobile.Forms.Services.EmbedIO.WebApi.GameLogic.Dto
{
    public class VerifyTicketInput
    {
        public string QrCodeData { get; set; }
        
        public string TicketIdentifier { get; set; }
        
        public string TicketPassword { get; set; }
        
    }
}
