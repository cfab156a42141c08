/*
 * Wraps a single player profile in the PlayerProfile property.
 */
namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class GetProfileOutput
    {
        public PlayerProfileDto PlayerProfile { get; set; }
    }
}
