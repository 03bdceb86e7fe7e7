/*
 * Holds per-date, per-source totals: the new account count, the practice match count, and two
 * parallel sets of counters, MatchCountD0 to D7 and PlayCountD0 to D7. The MatchCount names are
 * the same as those on the per-account PlayCountByUserAgeDto.
 */
namespace Common.Dto.ReportWorkers;

public class PlayCountByUserAgeReport
{
    public DateOnly Date{ get; set; }
    public string Source{ get; set; }
    public int NewAccountsCount{ get; set; }
    public int PracticeMatchCount { get; set; }
    public int MatchCountD0{ get; set; }
    public int MatchCountD1{ get; set; }
    public int MatchCountD2{ get; set; }
    public int MatchCountD3{ get; set; }
    public int MatchCountD4{ get; set; }
    public int MatchCountD5{ get; set; }
    public int MatchCountD6{ get; set; }
    public int MatchCountD7{ get; set; }
    public int PlayCountD0{ get; set; }
    public int PlayCountD1{ get; set; }
    public int PlayCountD2{ get; set; }
    public int PlayCountD3{ get; set; }
    public int PlayCountD4{ get; set; }
    public int PlayCountD5{ get; set; }
    public int PlayCountD6{ get; set; }
    public int PlayCountD7{ get; set; }
}
