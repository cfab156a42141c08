/*
 * Records one inventory object by id, with when it was found and an optional use time.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class InventoryObjectState 
    {
        public Guid Id { get; set; }

        public DateTimeOffset FoundDateTime { get; set; }

        public DateTimeOffset? UsedDateTime { get; set; }
    }
}
