/*
 * End-session response with no fields beyond the error data.
 */
namespace Common.Dto
{
    public class ServerEndSessionForUserResponse : BaseResponse
    { }
}
