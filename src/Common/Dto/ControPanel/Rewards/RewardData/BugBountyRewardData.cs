/*
 * Bug bounty row that adds an account id, a verified flag and an NFT count to the nickname, amount
 * and reports.
 */
namespace Common.Dto.ControPanel.Rewards.RewardData
{
    public class BugBountyRewardData
    {
        public string Nickname { get; set; }
        public string Description { get; set; }
        public string AccountId { get; set; }
        public bool IsVerified { get; set; }
        public decimal Amount { get; set; }
        public int ReportsCount { get; set; }
        public int NftsNumber { get; set; }
    }
}
