/*
 * Request naming the lootbox slot whose timer is sped up.
 */
namespace Common.Dto
{
    public class SpeedUpEarnedLootboxSlotDto
    {
        public string SlotId { get; set; }
    }
}
