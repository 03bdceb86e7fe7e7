/*
 * New-account response with an access token, a refresh token and an expiration time stored as a
 * long.
 */
namespace Common.Dto
{
    public class CreateNewAccountResponse : BaseResponse
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public long ExpirationTimeUtc { get; set; }
    }
}
