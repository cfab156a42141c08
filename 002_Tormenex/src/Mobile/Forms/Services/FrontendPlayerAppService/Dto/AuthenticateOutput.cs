/*
 * Tokens returned by the authenticate endpoint and passed back unchanged by Authenticate.
 */
namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class AuthenticateOutput
    {
        public string AccessToken { get; set; }
        public string EncryptedAccessToken { get; set; }
    }
}
