/*
 * Replies for cancelling or using a ticket, where the use reply reports expiry, and for reporting
 * an account.
 */
namespace Common.Dto {
    public class CancelTicketResponse : BaseResponse {
        
    }
    
    public class UseTicketResponse : BaseResponse {
        public bool IsExpired { get; set; }
    }

    public class ReportAccountResponse : BaseResponse {
        public ReportAccountResponse() {
        }
    }
}
