/*
 * Id and title pair for one aspect of a body part.
 */
using System;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class BodyPartAspectItem
    {
        public Guid Id { get; set; }

        public string Title { get; set; }
    }
}
