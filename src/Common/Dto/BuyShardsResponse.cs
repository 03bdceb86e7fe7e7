/*
 * Shard purchase response with an inventory delta and a nullable first-purchase flag.
 */
namespace Common.Dto
{
    public class BuyShardsResponse : BaseResponse
    {
        public List<ItemAmount> InventoryDelta { get; set; }
        public bool? IsFirstIAPPurchase { get; set; }
    }
}
