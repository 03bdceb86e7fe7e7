/*
 * Shop purchase response with per-player and total purchase counts, inventory changes, a
 * first-purchase flag and a supply-limit flag.
 */
namespace Common.Dto
{
    public class BuyShopDataResponse : BaseResponse
    {
        public ShopInfoCloudData ShopInfoCloudData { get;set; }
        public ShopTotalSupplyCloudData ShopTotalSupplyCloudData { get;set; }
        public InventoryChanges InventoryChanges { get; set; }
        public bool? IsFirstIAPPurchase { get; set; }

        public bool TotalSupplyReachError { get; set; }
    }
}
