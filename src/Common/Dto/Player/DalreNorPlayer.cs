/*
 * Describes one player's record: per-mode wins and losses, per-weapon kill counters and per-NFT
 * breakdowns. The nested types hold only data and are linked to each other only through the list
 * and enumerable properties.
 */
namespace Common.Dto.Player;

public class DalreNorPlayer
{
    public string AccountID { get; set; }
    public string Nickname { get; set; }
    public string ImageUrl { get; set; }
    public string CountryCode { get; set; }
    public string CountryName { get; set; }
    public int Deaths { get; set; }
    public int Kills { get; set; }
    public int Level { get; set; }
    public int FirstBloodMatches { get; set; }
    public decimal WinsPoints { get; set; }
    /// <summary>
    /// Each entry gives one game mode's wins and losses, the same DalreNorStats shape that each NFT
    /// entry uses.
    /// </summary>
    public List<DalreNorStats> Stats { get; set; }
    public IEnumerable<DalreNorWeapons> Weapons { get; set; }
    public List<DalreNorNFT> Nfts { get; set; }
}

public class DalreNorNFT
{
    public string Id { get; set; }
    public int FirstBloodMatches { get; set; }
    public decimal WinsPoints { get; set; }
    public List<DalreNorStats> Stats { get; set; }
}

/// <summary>
/// Holds one weapon id's kills, split by streak size, along with its assists and game count.
/// </summary>
public class DalreNorWeapons
{
    public string WeaponId { get; set; }
    public int Kills { get; set; }
    public int DoubleKills { get; set; }
    public int TripleKills { get; set; }
    public int QuadKills { get; set; }
    public int Assists { get; set; }
    public int GamesCount { get; set; }
}

public class DalreNorStats
{
    public string GameMode { get; set; }
    public int Wins { get; set; }
    public int Losses { get; set; }
}
