/*
 * Defines item, weapon, character, skin and battle-pass entries that all extend the
 * name-and-amount base. Items add an optional Chance. Weapons add level, wear, XP and id, can be
 * built from an account weapon, and expand into one dismantle reward for each unit of amount.
 */
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using VerkoSdk.ApiModels;

namespace Common.Dto.Store
{
    public class GameItemsDto : GameItemNameAmountDto
    {
        public decimal? Chance { get; set; }
    }

    public class GameWeaponDto : GameItemNameAmountDto
    {
        public int Level { get; set; }
        public decimal Wear { get; set; }
        public int XP { get; set; }
        public long Id { get; set; }

        public static GameWeaponDto GetGameWeaponDto(AccountWeapon accountWeapon)
        {
            return new GameWeaponDto()
            {
                amount = 1,
                item_name = accountWeapon.GetWeaponNftId() ?? accountWeapon.GameDataId,
                Id = accountWeapon.Id,
                Level = accountWeapon.Level,
                Wear = accountWeapon.Wear,
                XP = accountWeapon.XP
            };
        }

        public List<RewardDismantleWeaponDto> GetRewardDismantleWeaponDtos()
        {
            var list = new List<RewardDismantleWeaponDto>();
            // Makes amount identical entries. For example, amount 3 gives three entries, and zero
            // or a negative amount gives an empty list. TokenId and Nonce are left unset.
            for (int i = 0; i < amount; i++)
            {
                list.Add(new RewardDismantleWeaponDto() { Level = this.Level, Wear = this.Wear, XP = this.XP, Id = this.Id, UniqueId = this.item_name });
            }

            return list;
        }
    }

    public class GameCharacterDto : GameItemNameAmountDto
    {
    }

    public class GameCharacterSkinDto : GameItemNameAmountDto
    {
        public string SkinId { get; set; }
    }

    public class GameBattlePassDto : GameItemNameAmountDto
    {
    }
}
