/*
 * State of one account's lootbox slot: whether it is active, which lootbox it holds and at what
 * level, when it ends, and an instant-open counter.
 */
namespace Common.Dto;

public class EarnedLootboxCloudData
{
    public string AccountId { get; set; }
    public string SlotId { get; set; }
    public bool Active { get; set; }
    public int Level { get; set; }
    public string LootboxId { get; set; }
    public DateTime EndTime { get; set; }
    public int InstantOpenCount { get; set; }
}
