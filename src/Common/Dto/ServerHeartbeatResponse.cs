/*
 * Heartbeat response whose ValidAccountIds list starts empty rather than null.
 */
namespace Common.Dto
{
    public class ServerHeartbeatResponse : BaseResponse
    {
        public List<string> ValidAccountIds { get; set; } = new();
    }
}
