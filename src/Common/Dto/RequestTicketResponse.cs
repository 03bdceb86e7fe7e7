/*
 * Reply carrying the short info of a matchmaking ticket.
 */
using System;

namespace Common.Dto {
    [Serializable]
    public class RequestTicketResponse : BaseResponse  {
        public Common.Matchmaker.ShortTicketInfo Ticket { get; set; }
    }
}
