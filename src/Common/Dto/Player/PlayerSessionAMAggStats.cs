/*
 * Aggregated session stats result: error, total records and per-player entries.
 */
using System.Collections.Generic;

namespace Common.Dto.Player
{
    public class PlayerSessionAMAggStats
    {
        public string Error { get; set; }
        public int TotalRecords { get; set; }

        public List<PlayerSessionAMAggParams> playerData { get; set; }
    }
}
