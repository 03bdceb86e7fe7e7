/*
 * Holds one account's match counters, MatchCountD0 through MatchCountD7, for a source, with a flag
 * for practice matches. These are the same counter names that PlayCountByUserAgeReport uses.
 */
namespace Common.Dto.Player;

public class PlayCountByUserAgeDto
{
    public string AccountId { get; set; }
    public string Source { get; set; }
    public bool PracticeMatch { get; set; }
    public int MatchCountD0{ get; set; }
    public int MatchCountD1{ get; set; }
    public int MatchCountD2{ get; set; }
    public int MatchCountD3{ get; set; }
    public int MatchCountD4{ get; set; }
    public int MatchCountD5{ get; set; }
    public int MatchCountD6{ get; set; }
    public int MatchCountD7{ get; set; }
}
