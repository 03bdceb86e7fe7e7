/*
 * Weapon records: a weapon's numeric id, unique id, level, XP, decimal wear and nullable NftId,
 * plus a per-event record of the last forge time.
 */
namespace Common.Dto;

public class WeaponCloudData
{
    public long Id { get; set; }
    public string UniqueId { get; set; }
    public int Level { get; set; }
    public int XP { get; set; }

    public decimal Wear { get; set; }
    public string? NftId { get; set; }
}

public class WeaponForgeCloudData
{
    public string EventId { get; set; }
    public DateTime LastForgeDate { get; set; }
}
