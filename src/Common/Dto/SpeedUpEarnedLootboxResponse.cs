/*
 * Response to speeding up a lootbox, with the slot's state, inventory changes and the ad placement
 * record.
 */
namespace Common.Dto;

public class SpeedUpEarnedLootboxResponse : BaseResponse
{
    public EarnedLootboxCloudData Lootbox { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
    public AdPlacementCloudData AdPlacement { get; set; }
}
