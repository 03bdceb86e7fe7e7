/*
 * Snapshot of a weapon used for dismantle rewards. The entity constructor copies level, wear, XP,
 * id, token id and nonce, and stores GameDataId as UniqueId. Amount stays 1. The empty constructor
 * keeps the defaults, Level 1 and Amount 1.
 */
using Common.Data.Entities;

namespace Common.Dto.Store;

public class RewardDismantleWeaponDto
{
    public RewardDismantleWeaponDto(AccountWeapon weapon)
    {
        Level = weapon.Level;
        Wear = weapon.Wear;
        XP = weapon.XP;
        Id = weapon.Id;
        UniqueId = weapon.GameDataId;
        TokenId = weapon.TokenId;
        Nonce = weapon.Nonce;
    }
    public RewardDismantleWeaponDto()
    {
    }

    public int Level { get; set; } = 1;
    public decimal Wear { get; set; }
    public int XP { get; set; }
    public long Id { get; set; }
    public int Amount { get; set; } = 1;
    public string UniqueId { get; set; }
    public string? TokenId { get; set; }
    public int? Nonce { get; set; }
}
