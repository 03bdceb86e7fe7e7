/*
 * Response to a mission reward claim, with that mission's updated record and inventory changes.
 */
namespace Common.Dto;

public class CollectMissionEventMissionRewardResponse : BaseResponse
{
    public MissionEventMissionCloudData MissionEventMission { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
