/*
 * Daily login responses for collecting a reward and for buying the paid tier. Both return the
 * updated daily login record and the inventory changes.
 */
namespace Common.Dto;

public class CollectDailyLoginRewardResponse : BaseResponse
{
    public DailyLoginCloudData DailyLoginCloudData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class BuyDailyLoginPaidTierResponse : BaseResponse
{
    public DailyLoginCloudData DailyLoginCloudData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
