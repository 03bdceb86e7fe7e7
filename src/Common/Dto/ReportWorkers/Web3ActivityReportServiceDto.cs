/*
 * Holds daily counters per date: new Web3 and Web2_5 accounts and their DAU, arena players and
 * sessions, direct and public lending figures, and crowns and fiat spent.
 */
namespace Common.Dto.ReportWorkers;

public class Web3ActivityReportServiceDto
{
    public DateOnly Date { get; set; }
    public int NewWeb3Accs { get; set; }
    public int NewWeb2_5Accs { get; set; }
    public int Web3DAU { get; set; }
    public int Web2_5DAU { get; set; }
    public int PlayersInArena { get; set; }
    public int PlayersInArenaRewarded { get; set; }
    public int ArenaSessions { get; set; }
    /// <summary>
    /// Decimal, unlike the integer counters, so an average such as 7 sessions over 2 players keeps
    /// its 3.5.
    /// </summary>
    public decimal AvgPlayerArenaSessions { get; set; }
    public int DirectLends { get; set; }
    public int DirectTotalLends { get; set; }
    public int DirectLendTrans { get; set; }
    public int PublicBorrows { get; set; }
    public int PublicLends { get; set; }
    public int PublicTotalLends { get; set; }
    public int PublicLendTrans { get; set; }
    public decimal CrownsSpent { get; set; }
    public decimal FiatSpent { get; set; }
}
