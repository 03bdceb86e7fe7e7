/*
 * Response to starting an earned lootbox, with the slot's updated state and inventory changes.
 */
namespace Common.Dto;

public class StartEarnedLootboxResponse : BaseResponse
{
    public EarnedLootboxCloudData Lootbox { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
