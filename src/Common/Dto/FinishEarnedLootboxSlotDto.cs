/*
 * Request body naming the slot to finish; IsTutorial stays false unless it is set.
 */
namespace Common.Dto;

public class FinishEarnedLootboxSlotDto
{
    public string SlotId { get; set; }
    public bool IsTutorial { get; set; } = false;
}
