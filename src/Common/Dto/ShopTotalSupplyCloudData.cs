/*
 * Total purchase count recorded for one store item id.
 */
namespace Common.Dto;

public class ShopTotalSupplyCloudData
{
    public string StoreItemId { get; set; }
    public int TotalPurchaseCount { get; set; }
}
