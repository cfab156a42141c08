/*
 * Groups log entries under one scene, with the scene's id, name and ordering number.
 */
using System;
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class LogSceneGroup
    {
        public Guid SceneId { get; set; }

        public string SceneName { get; set; }

        public int SceneOrder { get; set; }

        public List<LogEntryListItem> Items { get; set; }
    }
}
