/*
 * Holds a scene's inventory objects in a list that the constructor creates empty, so callers can
 * append to it without a null check.
 */
using System.Collections.Generic;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto
{
    public class UserInvestigationInventoryState 
    {
        public UserInvestigationInventoryState()
        {
            Objects = new List<InventoryObjectState>();
        }
            
        public List<InventoryObjectState> Objects { get; set; }
    }
}
