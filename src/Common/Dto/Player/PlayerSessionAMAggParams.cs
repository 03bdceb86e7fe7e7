/*
 * Aggregated session stats for one player: kills, triple kills, deaths, optional kill/death ratio
 * and minimum win time, minimum game time, first bloods and match count.
 */
namespace Common.Dto.Player
{
    public class PlayerSessionAMAggParams
    {
        public string PlayerAccountId { get; set; }
        public decimal Kills { get; set; }
        public int TripleKills { get; set; }
        public int Deaths { get; set; }
        public decimal? KillsDeathsRatio { get; set; }
        public int? MinWinTime { get; set; }
        public int MinGameTime { get; set; }
        public int FirstBloodCount { get; set; }
        public int MatchesCount { get; set; }
    }
}
