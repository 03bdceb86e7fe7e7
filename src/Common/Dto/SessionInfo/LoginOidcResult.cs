/*
 * Adds id and refresh tokens plus two expiry values to BaseResponse.
 */
namespace Common.Dto.SessionInfo;

public class LoginOidcResult : BaseResponse
{
    public string id_token { get; set; }
    public string refresh_token { get; set; }
    public long expires_in { get; set; }
    public long expiration_time_utc { get; set; }
}
