/*
 * Chapter entry for lists: its id, name and summary, and the scene items it contains.
 */
using System;
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class ChapterListItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Summary { get; set; }

        public List<SceneListItem> Scenes { get; set; }
    }
}
