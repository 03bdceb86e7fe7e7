/*
 * Holds a player's NFT statistics: account-level ranks and scores, profile fields, and a
 * dictionary of per-NFT records. Each of those records has its own dictionary of weapon stats
 * keyed by string.
 */
namespace Common.Dto.Player;

public class PlayerNftStats
{
    public string accountID { get; set; }
    public int sessions { get; set; }
    public int valid_nft_wins_rank { get; set; }
    public int valid_nft_kills_rank { get; set; }
    public decimal valid_nft_winScore { get; set; }
    public decimal valid_nft_count { get; set; }
    
    public string nickname { get; set; }
    public string imageUrl { get; set; }
    public string countryCode { get; set; }
    public string countryName { get; set; }
    
    /// <summary>
    /// Keyed by string, and each value also carries its own id; nothing here keeps the key and that
    /// id the same.
    /// </summary>
    public Dictionary<string, PlayerNftStatsPlayerNft> nfts { get; set; }
}

public class PlayerNftStatsPlayerNft
{
    public string id { get; set; }
    public int wins { get; set; }
    public int deaths { get; set; }
    public decimal winScore { get; set; }
    public int firstBloodCount { get; set; }
    public bool isInWallet { get; set; }
    public int games { get; set; }
    public decimal xp { get; set; }
    public decimal characterToken { get; set; }
    public int level { get; set; }
    public string perk1 { get; set; }
    public int perk1Value { get; set; }
    public string perk2 { get; set; }
    /// <summary>
    /// Nullable, unlike perk1Value, so a missing second perk value stays null instead of reading as
    /// zero.
    /// </summary>
    public int? perk2Value { get; set; }
    
    public int vitality { get; set; }
    public int agility { get; set; }
    public int defense { get; set; }
    
    public Dictionary<string, PlayerNftStatsWeaponsStat> weapons { get; set; }
}
