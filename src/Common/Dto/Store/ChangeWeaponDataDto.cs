/*
 * Holds one weapon's pending XP, level and wear deltas. It converts them to a negated rollback
 * copy, a one-unit item entry named by UniqueId, and the WeaponChanges model, which uses the
 * numeric Id.
 */
using VerkoSdk.ApiModels;

namespace Common.Dto.Store;

public class ChangeWeaponDataDto
{
    public long Id { get; set; }
    public int XPChange { get; set; }
    public int LevelChange { get; set; }
    public decimal WearChange { get; set; }
    public string UniqueId { get; set; }

    public ChangeWeaponDataDto ToRollbackChangeWeaponDataDto()
    {
        // UniqueId is left unset on the rollback copy. Calling ToGameItemNameAmountDto on that
        // copy therefore gives a null item_name.
        return new ChangeWeaponDataDto()
        {
            Id = Id,
            XPChange = -XPChange,
            LevelChange = -LevelChange,
            WearChange = -WearChange,
        };
    }

    public GameItemNameAmountDto ToGameItemNameAmountDto()
    {
        return new GameItemNameAmountDto()
        {
            amount = 1,
            item_name = this.UniqueId
        };
    }

    public WeaponChanges ToWeaponChanges()
    {
        return new WeaponChanges()
        {
            WeaponId = Id,
            LevelDelta = LevelChange,
            WearDelta = WearChange,
            XPDelta = XPChange
        };
    }
}
