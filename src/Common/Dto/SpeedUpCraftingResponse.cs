/*
 * Crafting speed-up response carrying the updated crafting item record.
 */
namespace Common.Dto
{
    public class SpeedUpCraftingResponse : BaseResponse
    {
        public CraftingItemCloudData Item { get; set; }
    }
}
