/*
 * Defines NFT response shapes that share the empty BaseDynamicDataResponse base, so one return
 * type can carry a character payload, weapon dynamic data, character or weapon metadata, a weapon
 * list or an error message. Character responses wrap per-game NftDynamicData entries under a
 * collection name. Weapon lookups pair metadata and dynamic data with a token id and nonce in
 * WeaponDataResponse, and WeaponDatasResponse collects them.
 */
using VerkoSdk.ApiModels;

namespace Common.Dto.DynamicData;

/// <summary>
/// Empty base with no members; the derived types add all the data.
/// </summary>
public class BaseDynamicDataResponse
{
    
}
public class DynamicDataCharacterResponse: BaseDynamicDataResponse
{
    public string collectionName { get; set; }
    public List<CharacterGameData> gameData { get; set; }
}
    
public class CharacterGameData
{
    /// <summary>
    /// Defaults to "WelsaLor" unless a caller or deserialized input sets another name.
    /// </summary>
    public string gameName { get; set; } = "WelsaLor";
    public NftDynamicData dynamicData { get; set; }
}

public class DynamicDataErrorResponse: BaseDynamicDataResponse
{
    public string Error { get; set; }
}
    
public class DynamicDataWeaponResponse: BaseDynamicDataResponse
{
    public int XP { get; set; }
    public decimal Wear { get; set; }
    public int Level { get; set; }
    public int StarLevel { get; set; }
    public List<DynamicDataWeaponStatsResponse> Stats { get; set; }
}

public class MetadataCharacterResponse: BaseDynamicDataResponse
{
    public string image { get; set; }
    public List<VerkoSdk.VerkoClient.NFTAttribute> attributes { get; set; }
    public string description { get; set; }
    public string name { get; set; }
}

public class MetadataWeaponResponse: BaseDynamicDataResponse
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Stats { get; set; }
    public List<VerkoSdk.VerkoClient.NFTAttribute> Attributes { get; set; }
}

public class WeaponDataDto
{
    /// <summary>
    /// Token id plus nonce identify one weapon; WeaponDataResponse carries the same pair next to
    /// its metadata and dynamic data.
    /// </summary>
    public string TokenId { get; set; }
    public int Nonce { get; set; }
}

public class WeaponDatasResponse: BaseDynamicDataResponse
{
    public List<WeaponDataResponse> WeaponDatas { get; set; }
}

public class WeaponDataResponse
{
    public MetadataWeaponResponse Metadata { get; set; }
    public DynamicDataWeaponResponse DynamicData { get; set; }
    public string TokenId { get; set; }
    public int Nonce { get; set; }
    public string ImageUrl { get; set; }
}
