/*
 * Player figures used for match setup: account, MMR, character level and tier, weapon level and
 * stars, and matches played.
 */
namespace Common.Dto.Player
{
    public class PlayerMatchSetupInfoDto
    {
        public string AccountId { get; set; }
        public int PlayerMMR { get; set; }
        public int CharacterLevel { get; set; }
        public int CharacterTier { get; set; }
        public int WeaponLevel { get; set; }
        public int WeaponStars { get; set; }
        public int MatchesPlayed { get; set; }
    }
}
