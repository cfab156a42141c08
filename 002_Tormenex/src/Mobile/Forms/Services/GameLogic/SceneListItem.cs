/*
 * Scene entry for lists: id, name, duration, optional photo, completion flag, state text, colour
 * and icon strings, a WtoTrackers string, the optional analysis web content file id, and optional
 * decimal coordinates.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class SceneListItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public TimeSpan Duration { get; set; }

        public Guid? PhotoFileId { get; set; }

        public bool IsCompleted { get; set; }

        public string StateText { get; set; }

        public string StateColor { get; set; }

        public string StateIcon { get; set; }

        public string WtoTrackers { get; set; }

        public Guid? AnalysisWebContentFileId { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }
    }
}
