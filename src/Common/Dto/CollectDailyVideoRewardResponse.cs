/*
 * Response to a daily video reward claim, with the updated video progress record and inventory
 * changes.
 */
namespace Common.Dto;

public class CollectDailyVideoRewardResponse : BaseResponse
{
    public DailyVideoCloudData DailyVideoCloudData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
