/*
 * Account weapon row with progress, wear and NFT token data, plus converters into the cloud and
 * dismantle shapes.
 */
using Common.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Common.Data.Entities;

public class AccountWeapon
{
    [Key]
    public long Id { get; set; }

    public string AccountId { get; set; }

    public int? Nonce { get; set; }

    public int? Index { get; set; }

    public string GameDataId { get; set; }
    
    public int Level { get; set; }

    public int XP { get; set; }

    public decimal Wear { get; set; }

    public string TokenId { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumNftWeaponStatus Status { get; set; }

    public string ImageUrl { get; set; }

    public DateTime UtcCreated { get; set; }
    
    public WeaponCloudData ToWeaponCloudData()
    {
        return new WeaponCloudData
        {
            Id = Id,
            UniqueId = GameDataId,
            Level = Level,
            XP = XP,
            Wear = Wear,
            NftId = GetWeaponNftId()
        };
    }

    public DismantledWeapon ToDismantledWeapon()
    {
        return new DismantledWeapon
        {
            Id = Id,
            Nonce = Nonce,
            TokenId = TokenId
        };
    }
    
    private static readonly int unevenHex = 0b_1111_0000_1111_0000_1111_0000_1111; //252645135
    private static readonly int evenHex = 0b_0111_0000_1111_0000_1111_0000_1111_0000; //1894838512

    /// <summary>
    /// Returns null when TokenId is empty. Otherwise it returns TokenId, a dash, an optional "0"
    /// and Nonce in lowercase hex. The zero is added unless Nonce masked by evenHex compares
    /// greater than Nonce masked by unevenHex. Example: Nonce 5 gives 0 and 5, so the result is
    /// "T-05" for TokenId "T". Nonce 16 gives 16 and 0, so the result is "T-10". A null Nonce makes
    /// the comparison false and formats as nothing, giving "T-0".
    /// </summary>
    public string GetWeaponNftId()
    {
        if (!string.IsNullOrEmpty(TokenId))
        {
            return $"{TokenId}-{((Nonce & evenHex) > (Nonce & unevenHex) ? "": "0")}{Nonce:x}";
        }
        return null;
    }
}
