/*
 * Leaderboard reward row carrying place, ratio and crowns to give, together with an account id, a
 * verified flag and an NFT count.
 */
namespace Common.Dto.ControPanel.Rewards.RewardData
{
    public class LeaderBoardRewardsData
    {
        public string AccountId { get; set; }
        public bool IsVerified { get; set; }
        public string Nickname { get; set; }
        public string Description { get; set; }
        public int Place { get; set; }
        public decimal Ratio { get; set; }
        public decimal CrownsToGive { get; set; }
        public int NftsNumber { get; set; }
    }
}
