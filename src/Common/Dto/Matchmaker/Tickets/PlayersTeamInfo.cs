/*
 * One team: its index, an integer rating and each player's account and match count.
 */
using System.Collections.Generic;

namespace Common.Dto.Matchmaker.Tickets
{
    [System.Serializable]
    public class PlayersTeamInfo
    {
        public int TeamIndex { set; get; }
        public int TeamRating { set; get; }
        public List<PlayerTeamInfo> PlayersInfo { get; set; }
    }
}
