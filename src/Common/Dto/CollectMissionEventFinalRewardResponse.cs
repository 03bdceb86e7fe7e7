/*
 * Response to a final mission event reward claim, with the updated event record and inventory
 * changes.
 */
namespace Common.Dto;

public class CollectMissionEventFinalRewardResponse : BaseResponse
{
    public MissionEventCloudData MissionEvent { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
