/*
 * One scene question with its id, display number, title and list of answer options.
 */
using System;
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneQuestion
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public string Title { get; set; }

        public List<SceneAnswer> Answers { get; set; }
    }
}
