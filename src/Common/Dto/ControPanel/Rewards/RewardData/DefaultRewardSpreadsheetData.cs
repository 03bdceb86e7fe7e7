/*
 * Default reward row with likes and crowns to give, extended with an NFT count, an account id and
 * a verified flag.
 */
namespace Common.Dto.ControPanel.Rewards.RewardData
{
    public class DefaultRewardSpreadsheetData
    {
        public string Nickname { get; set; }
        public string Description { get; set; }
        public decimal LikesNumber { get; set; }
        public decimal CrownsToGive { get; set; }
        public int NftsNumber { get; set; }
        public string AccountId { get; set; }
        public bool IsVerified { get; set; }
    }
}
