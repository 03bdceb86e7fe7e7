/*
 * Lootbox opening response with the lootbox id and the inventory changes.
 */
namespace Common.Dto
{
    public class OpenLootboxResponse : BaseResponse
    {
        public string LootboxId { get; set; }
        public InventoryChanges InventoryChanges { get; set; }
    }
}
