/*
 * Keeps an investigation's log entries in a list created empty at construction, so entries can be
 * added right away.
 */
namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationLogState 
    {
        public UserInvestigationLogState()
        {
            Entries = new System.Collections.Generic.List<LogEntryState>();
        }
            
        public System.Collections.Generic.List<LogEntryState> Entries { get; set; }
    }
}
