/*
 * Records one named reward and its amount for the player session in PlayerSessionId, with
 * IsLenderReward marking lender rewards.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class PlayerSessionReward
    {
        public int Id { get; set; }
        [ForeignKey("PlayerSession")]
        public long PlayerSessionId { get; set; }
        public string RewardName { get; set; }
        public int RewardAmount { get; set; }
        public bool IsLenderReward { get; set; }
    }
}
