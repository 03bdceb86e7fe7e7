/*
 * Nickname and account id pair, both defaulting to empty strings instead of null.
 */
namespace Common.Data.Entities
{
    public class NicknameGameStats
    {
        public string Nickname { get; set; } = "";
        public string AccountId { get; set; } = "";
    }
}
