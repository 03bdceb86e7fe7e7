/*
 * Crafting start response with the item record and an inventory delta.
 */
namespace Common.Dto
{
    public class StartCraftingResponse : BaseResponse
    {
        public CraftingItemCloudData Item { get; set; }
        public List<ItemAmount> InventoryDelta { get; set; }
    }
}
