/*
 * Collects the answers given to investigation questions, starting with an empty list so a new
 * state can record answers without a null check.
 */
namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationQuestionsState 
    {
        public UserInvestigationQuestionsState()
        {
            Answers = new System.Collections.Generic.List<UserInvestigationAnswerState>();
        }
            
        public System.Collections.Generic.List<UserInvestigationAnswerState> Answers { get; set; }
    }
}
