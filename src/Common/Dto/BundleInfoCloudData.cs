/*
 * Bundle purchase record: bundle id, purchase count and purchase date stored as a long.
 */
namespace Common.Dto;

public class BundleInfoCloudData
{
    public string BundleId { get; set; }
    public int PurchaseCount { get; set; }
    public long PurchaseDateTicks { get; set; }
}
