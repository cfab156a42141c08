/*
 * Holds the session record that UserAuthentication keeps in the secure cache: the access token,
 * its encrypted form and the player profile.
 */
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;

namespace Tormenex.Mobile.Forms.Services
{
    public class UserAuthenticationInfo
    {
        public string Token { get; set; }

        public string EncryptedToken { get; set; }

        public PlayerProfileDto PlayerProfile { get; set; }

        /// <summary>
        /// A shared static instance with no tokens and a fixed email value, so a change to it is
        /// seen by every holder.
        /// </summary>
        public static readonly UserAuthenticationInfo Anonymous = new UserAuthenticationInfo
        {
            PlayerProfile = new PlayerProfileDto { EmailAddress = "7C0BA402-6548-418D-AD25-F12F93CA48C6" }
        };
    }
}
