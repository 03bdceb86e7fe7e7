/*
 * Leaderboard reward row as read: nickname, description, int place, decimal ratio and crowns to
 * give.
 */
namespace Common.Dto.ControPanel.Rewards.FromExcelData
{
    public class LeaderboardFromExcelData
    {
        public string Nickname { get; set; }
        public string Description { get; set; }
        public int Place { get; set; }
        public decimal Ratio { get; set; }
        public decimal CrownsToGive { get; set; }
    }
}
