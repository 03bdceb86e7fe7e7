/*
 * A team index with the list of tickets for that team.
 */
using System.Collections.Generic;

namespace Common.Dto.Matchmaker
{
    public class TeamTicketsIndex
    {
        public int Index { get; set; }
        public List<MatchmakerTicketRedisModel> Tickets { get; set; }
    }
}
