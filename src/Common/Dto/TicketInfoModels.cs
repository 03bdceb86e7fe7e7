/*
 * Replies that return a matchmaking ticket, either as short info or as a
 * MatchmakerTicketRedisModel. The file also defines an empty reply for completing session tickets.
 */
using System;
using Common.Dto.Matchmaker;

namespace Common.Dto {
    [Serializable]
    public class TicketInfoResponse : BaseResponse {
        public Common.Matchmaker.ShortTicketInfo Ticket { get; set; }
    }

    [Serializable]
    public class GetTicketRedisModelResult : BaseResponse {
        public MatchmakerTicketRedisModel Ticket { get; set; }
    }
    
    public class CompleteSessionTicketsResult : BaseResponse {
        
    }
}
