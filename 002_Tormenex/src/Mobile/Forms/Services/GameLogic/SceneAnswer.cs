/*
 * One answer option: its id, the id of its question, a title and a checked flag.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneAnswer
    {
        public Guid Id { get; set; }

        public Guid QuestionId { get; set; }

        public string Title { get; set; }

        public bool IsChecked { get; set; }
    }
}
