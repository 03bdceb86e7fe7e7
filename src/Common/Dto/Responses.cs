/*
 * Weapon operation responses. Buying returns the weapon id as a string, while the other responses
 * use long ids, plus item deltas. The lookup returns id strings alongside full weapon records, and
 * fusing returns a weapon record and the removed ids. Dismantling returns the weapon id, upgrading
 * the updated weapon, forging the per-event forge record, and sacrificing only inventory changes.
 * All but buying and the lookup include InventoryChanges.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class BuyWeaponResponse : BaseResponse
{
    public string WeaponId { get; set; }
    public List<ItemAmount> InventoryDelta { get; set; }
}

public class GetWeaponsResponse : BaseResponse
{
    public IEnumerable<string> Data { get; set; }
    public IEnumerable<WeaponCloudData> NewWeaponsData { get; set; }
}

public class FuseWeaponResponse : BaseResponse
{
    public WeaponCloudData WeaponData { get; set; }
    public List<long> RemovedWeapons { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class DismantleWeaponResponse : BaseResponse
{
    public long WeaponId { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class UpgradeWeaponResponse : BaseResponse
{
    public WeaponCloudData WeaponData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class ForgeWeaponResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
    public WeaponForgeCloudData WeaponForgeCloudData { get; set; }
}

public class SacrificeWeaponResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
}
