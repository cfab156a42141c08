/*
 * Inventory item that can be locked, adding the lock type and the required code length.
 */
namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class UnlockableInventoryListItem : InventoryListItem
    {
        public string LockType { get; set; }

        public int CodeLength { get; set; }
    }
}
