/*
 * One player's account ID and number of matches played.
 */
namespace Common.Dto.Matchmaker.Tickets
{
    [System.Serializable]
    public class PlayerTeamInfo
    {
        public string AccountId { get; set; }
        public int MatchesPlayed { get; set; }
    }
}
