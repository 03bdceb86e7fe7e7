/*
 * Pairs a RewardPool entry with a decimal Amount.
 */
using Common.Dto.GameData;

namespace Common.Dto.Inventory
{
    public class PoolItemAmountDto
    {
        public RewardPool PoolItem { get; set; }
        public decimal Amount { get; set; }
    }
}
