/*
 * Purchase count for one daily shop item, plus its latest purchase time stored as DateTime ticks.
 */
namespace Common.Dto;

public class DailyShopDealCloudData
{
    public string StoreItemId { get; set; } // Item store id('OfferItem_DailyShopFreeOffer_040_1')
    public int PurchaseCount { get; set; }
    public long MostRecentPurchaseDateTicks { get; set; }
}
