/*
 * One log entry for display: its id, number, title, text, optional image or video file ids, and a
 * TimeSpan time.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class LogEntryListItem
    {
        public Guid Id { get; set; }

        public int Num { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public Guid? ImageFileId { get; set; }
        
        public Guid? VideoFileId { get; set; }

        public TimeSpan Time { get; set; }
    }
}
