/*
 * Reply carrying rebalanced player team assignments together with the event id and Photon region
 * they apply to.
 */
using System.Collections.Generic;
using Common.Dto.Matchmaker.Tickets;

namespace Common.Dto {
    public class GetRebalancedPlayerTeamsResult : BaseResponse {
        public List<PlayersTeamInfo> PlayerTeamsInfo { get; set; }
        public string EventId { get; set; }
        public string PhotonRegion { get; set; }
    }
}
