/*
 * One reward row as read: nickname, description, decimal likes count and crowns to give.
 */
namespace Common.Dto.ControPanel.Rewards.FromExcelData
{
    public class DefaultFromExcelData
    {
        public string Nickname { get; set; }
        public string Description { get; set; }
        public decimal LikesNumber { get; set; }
        public decimal CrownsToGive { get; set; }
    }
}
