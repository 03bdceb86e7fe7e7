/*
 * Session stats result: error, total records and per-session entries.
 */
using System.Collections.Generic;

namespace Common.Dto.Player
{
    public class PlayerSessionAMStats
    {
        public string Error { get; set; }
        public int TotalRecords { get; set; }

        public List<PlayerSessionAMParams> playerSessionData { get; set; }
    }
}
