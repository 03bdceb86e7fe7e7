/*
 * Weapon requests: fuse and sacrifice each name a main weapon plus a list of secondary weapon ids.
 * Dismantle and upgrade name one weapon, and forge names an event and a price id.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class SacrificeWeaponDto
{
    public long MainWeapon { get; set; }
    public List<long> SecondaryWeaponsToSacrifice { get; set; }
}

public class FuseWeaponDto
{
    public long MainWeapon { get; set; }
    public List<long> SecondaryWeaponsToFuse { get; set; }

}

public class DismantleWeaponDto
{
    public long WeaponId { get; set; }
}

public class UpgradeWeaponDto
{
    public long WeaponId { get; set; }
}

public class ForgeWeaponDto
{
    public string EventId { get; set; }
    public string PriceId { get; set; }
}
