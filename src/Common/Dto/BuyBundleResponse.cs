/*
 * Bundle purchase response with bundle data, an inventory delta and a nullable first-purchase
 * flag.
 */
namespace Common.Dto
{
    public class BuyBundleResponse : BaseResponse
    {
        public BundleInfoCloudData BundleData { get; set; }
        public List<ItemAmount> InventoryDelta { get; set; }
        public bool? IsFirstIAPPurchase { get; set; }
    }
}
