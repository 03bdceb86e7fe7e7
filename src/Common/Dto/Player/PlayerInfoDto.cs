/*
 * Holds a player's profile, aggregate stats, rewards and per-weapon kill and assist totals, all
 * with lowercase property names. Both lists start out empty rather than null, so callers can add
 * to them directly. stats has no initializer and stays null until it is assigned.
 */
namespace Common.Dto.Player;

public class PlayerInfoDto
{
    public string nickname { get; set; }
    public string imageUrl { get; set; }
    public string accountID { get; set; }
    public Stats stats { get; set; }
    public string countryCode { get; set; }
    public string countryName { get; set; }
    public List<Reward> rewards { get; set; } = new List<Reward>();
    public List<WeaponAgg> wpKills { get; set; } = new List<WeaponAgg>();
    public class Stats
    {
        public int placeKills { get; set; }
        public int placeTDWins { get; set; }
        public int placeFFAWins { get; set; }

        public int totalKills { get; set; }
        public int totalDeaths { get; set; }
        public int tdWins { get; set; }
        public int ffaWins { get; set; }
        public int ffaGames { get; set; }
        public decimal ffaWinPoints { get; set; }
        public int ffaSessions { get; set; }
        public int firstBloodMatches { get; set; }
    }
    
    public class Reward
    {
        public string type { get; set; }
        public decimal crowns { get; set; }
    }

    public class WeaponAgg
    {
        /// <summary>
        /// Has an account id of its own next to the weapon, so entries can be grouped by account
        /// and weapon.
        /// </summary>
        public string account { get; set; }
        public string weapon { get; set; }
        public int kills { get; set; }
        public int assists { get; set; }
    }
}
