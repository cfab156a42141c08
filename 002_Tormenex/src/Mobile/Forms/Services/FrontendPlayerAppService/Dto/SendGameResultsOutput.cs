/*
 * Flags returned by SendGameResults for authentication, team-player lookup and validation
 * outcomes, plus a list of strings used when several team players match.
 */
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class SendGameResultsOutput
    {
        public bool NotAuthenticated { get; set; }

        public bool NoTeamPlayerFound { get; set; }

        public bool NotValidated { get; set; }

        public List<string> MultipleTeamPlayersFound { get; set; }
    }
}
