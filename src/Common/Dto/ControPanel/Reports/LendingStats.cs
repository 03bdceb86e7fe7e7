/*
 * Per-account int counts of sessions played, split into owned, public or direct borrow, public or
 * direct lend, and free sessions.
 */
namespace Common.Dto.ControPanel.Reports
{
    public class LendingStats
    {
        public string AccountId { get; set; }
        public string Nickname { get; set; }
        public int OwnedPlayed { get; set; }
        public int PublicBorrowPlayed { get; set; }
        public int DirectBorrowPlayed { get; set; }
        public int PublicLendedPlayed { get; set; }
        public int DirectLendedPlayed { get; set; }
        public int FreeSessionsPlayed { get; set; }
    }
}
