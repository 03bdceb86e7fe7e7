/*
 * An id token string paired with its expiry as a long.
 */
namespace Common.Dto.ControPanel
{
    public class UserTokenOptions
    {
        public string id_token { get; set; }
        public long expires_at { get; set; }
    }
}
