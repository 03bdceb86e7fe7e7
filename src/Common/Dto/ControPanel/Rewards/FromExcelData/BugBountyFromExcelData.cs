/*
 * One bug bounty row as read: nickname, description, decimal amount and number of reports.
 */
namespace Common.Dto.ControPanel.Rewards.FromExcelData
{
    public class BugBountyFromExcelData
    {
        public string Nickname { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public int ReportsCount { get; set; }
    }
}
