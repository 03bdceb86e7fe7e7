/*
 * Spreadsheet payload as a title plus its data in one string.
 */
namespace Common.Dto.ControPanel.Rewards
{
    public class RewardsSpreadsheet
    {
        public string title { get; set; }
        public string data { get; set; }
    }
}
