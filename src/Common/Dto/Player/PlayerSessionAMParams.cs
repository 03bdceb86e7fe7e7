/*
 * One player session record: first blood flag, match time in seconds, triple kills, kills, deaths,
 * placement, bot count, start and end times, username and account ID.
 */
using System;

namespace Common.Dto.Player
{
    public class PlayerSessionAMParams
    {
        public bool hasFirstBlood { get; set; }
        public int matchTimeInSecs { get; set; }
        public int tripleKills { get; set; }
        public int kills { get; set; }
        public int deaths { get; set; }
        public int placement { get; set; }
        public int botsCount { get; set; }
        public DateTime sessionStartTime { get; set; }
        public DateTime sessionEndTime { get; set; }
        public string username { get; set; }
        public string accountId { get; set; }
    }
}
