using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    /// <summary>
    /// An inventory entry; FoundTime records when it was found.
    /// </summary>
    public class InventoryListItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public TimeSpan FoundTime { get; set; }

        /// <summary>
        /// Flags objects the player has not opened yet.
        /// </summary>
        public bool IsNew { get; set; }

        public string Type { get; set; }
    }
}
