/*
 * Response to a daily mission reward claim, with the updated mission record and inventory changes.
 */
namespace Common.Dto;

public class CollectBattlePassDailyMissionRewardResponse : BaseResponse
{
    public BattlePassDailyMissionCloudData DailyMission { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
