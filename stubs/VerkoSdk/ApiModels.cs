// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk.ApiModels;

/// <summary>
/// An item name with an amount; the base of the project's reward and store DTOs.
/// </summary>
public class GameItemNameAmountDto
{
    public string item_name { get; set; }
    public decimal amount { get; set; }
}

/// <summary>
/// A named talent level (or a change of it).
/// </summary>
public class Talent
{
    public string name { get; set; }
    public int value { get; set; }
}

/// <summary>
/// Dynamic data of a character NFT. UpdateNftDynamicDataStats takes it as changes (deltas).
/// </summary>
public class NftDynamicData
{
    public int level { get; set; }
    public int character_tokens { get; set; }
    public decimal earn_rate { get; set; }
    public int health { get; set; }
    public int shield { get; set; }
    public int talent_points_available { get; set; }
    public int talent_points_total { get; set; }
    public List<Talent> talents { get; set; }
}

/// <summary>
/// Dynamic data of a weapon NFT.
/// </summary>
public class DynamicDataResponseDto
{
    public List<VerkoClient.NFTStat> Stats { get; set; }
}

/// <summary>
/// Daily statistics of crowns burnt, by category. The values are decimal numbers as text.
/// </summary>
public class CrtReportDto
{
    /// <summary>yyyy-MM-dd</summary>
    public string date { get; set; }
    public string crowns_burnt_on_char_upgrades { get; set; }
    public string crowns_burnt_on_weapon_upgrades { get; set; }
    public string crowns_burnt_on_iaps { get; set; }
    public string crowns_burnt_on_premium_bp { get; set; }
    public string crowns_burnt_on_borrow_char { get; set; }
}

/// <summary>
/// A token the game accepts. The callers only read it from stored JSON and pass it on, so it keeps
/// the stored JSON's fields as they are.
/// </summary>
public class AllowedTokenModel
{
    [Newtonsoft.Json.JsonExtensionData]
    public IDictionary<string, Newtonsoft.Json.Linq.JToken> Fields { get; set; } = new Dictionary<string, Newtonsoft.Json.Linq.JToken>();
}

/// <summary>
/// Named by a using alias in the callers; nothing of it is used.
/// </summary>
public class GameMap
{
}
