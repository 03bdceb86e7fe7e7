/*
 * One guest row: account, nickname, decimal crown total and an over-limit flag.
 */
namespace Common.Dto.ControPanel.Reports
{
    public class GuestCrowns
    {
        public string AccountId { get; set; }
        public string Nickname { get; set; }
        public decimal EarnedCrowns { get; set; }
        public bool IsOverLimit { get; set; }
    }
}
