/*
 * Response to finishing an earned lootbox, with the slot's updated state and inventory changes.
 */
namespace Common.Dto;

public class FinishEarnedLootboxResponse : BaseResponse
{
    public EarnedLootboxCloudData Lootbox { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}
