/*
 * Replies for ticket ownership checks, which return the ticket model, and for state update and
 * disconnect calls, which add nothing to the base response.
 */
using System;
using Common.Dto.Matchmaker;

namespace Common.Dto {
    [Serializable]
    public class AccountTicketOwnershipResult : BaseResponse {
        public MatchmakerTicketRedisModel Ticket { get; set; }
    }

    [Serializable]
    public class RequestTicketStateUpdateResult : BaseResponse {
        
    }
    
    public class ServerPlayerTicketDisconnectedResponse : BaseResponse {
        
    }
}
