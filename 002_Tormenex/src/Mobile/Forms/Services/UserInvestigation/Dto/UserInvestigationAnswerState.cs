/*
 * Records which answer was chosen for a question and when it was chosen.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationAnswerState 
    {
        public Guid QuestionId { get; set; }

        public Guid AnswerId { get; set; }

        public DateTimeOffset Date { get; set; }
    }
}
