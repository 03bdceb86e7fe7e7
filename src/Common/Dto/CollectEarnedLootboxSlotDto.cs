/*
 * Request body naming, by its SlotId, the lootbox slot to collect.
 */
namespace Common.Dto;

public class CollectEarnedLootboxSlotDto
{
    public string SlotId { get; set; }
}
