/*
 * Request carrying a refresh token in a lower-case property.
 */
namespace Common.Dto
{
    public class RefreshTokenRequest
    {
        public string refreshToken { get; set; }
    }
}
