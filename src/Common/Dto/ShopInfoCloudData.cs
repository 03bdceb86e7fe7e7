/*
 * Per-player shop record: store item id, purchase count and purchase date as a long.
 */
namespace Common.Dto;

public class ShopInfoCloudData
{
    public string StoreItemId { get; set; }
    public int PurchaseCount { get; set; }
    public long PurchaseDateTicks { get; set; }
}
