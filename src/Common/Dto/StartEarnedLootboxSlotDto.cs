/*
 * Request naming the earned lootbox slot to start.
 */
namespace Common.Dto
{
    public class StartEarnedLootboxSlotDto
    {
        public string SlotId { get; set; }
    }
}
