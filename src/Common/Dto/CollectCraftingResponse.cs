/*
 * Crafting collection response with the crafted item record and an inventory delta.
 */
namespace Common.Dto
{
    public class CollectCraftingResponse : BaseResponse
    {
        public CraftingItemCloudData Item { get; set; }
        public List<ItemAmount> InventoryDelta { get; set; }
    }
}
