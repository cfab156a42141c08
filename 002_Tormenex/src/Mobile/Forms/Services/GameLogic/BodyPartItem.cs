/*
 * Body part node with an id and a name; Parts nests child parts, so the nodes form a tree.
 */
using System;
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class BodyPartItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<BodyPartItem> Parts { get; set; }
    }
}
