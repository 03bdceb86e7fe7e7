/*
 * Crafting finish response with the item record and an inventory delta.
 */
namespace Common.Dto
{
    public class FinishCraftingResponse : BaseResponse
    {
        public CraftingItemCloudData Item { get; set; }
        public List<ItemAmount> InventoryDelta { get; set; }
    }
}
