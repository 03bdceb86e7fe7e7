/*
 * Replies for server-side ticket calls. They return a ticket list, whether a player's ticket had
 * expired when it was used, a disconnect acknowledgement, and player team assignments.
 */
using System;
using System.Collections.Generic;
using Common.Dto.Matchmaker.Tickets;
using Common.Matchmaker;

namespace Common.Dto {
    public class ServerGetTicketsResponse : BaseResponse {
        public List<ServerTicketInfo> Tickets { get; set; }
    }
    
    [Serializable]
    public class ServerPlayerTicketUseResponse : BaseResponse {
        public bool IsExpired { get; set; }
    }

    /// <summary>
    /// This type has no fields of its own, so only the base response content is returned.
    /// </summary>
    public class TicketDisconnectedResponse : BaseResponse {
    }
    
    [Serializable]
    public class ServerGetPlayerTeamsResponse : BaseResponse {
        public List<PlayersTeamInfo> PlayersTeamsInfo { get; set; }
        
    }
}
