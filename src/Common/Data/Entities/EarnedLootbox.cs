using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using Common.Dto;

namespace Common.Data.Entities;

/// <summary>
/// A slot is empty when LootboxId is null or empty; Active separates locked from unlocking or
/// openable.
/// </summary>
public class EarnedLootbox
{
    /// <summary>
    /// Player account
    /// </summary>
    public string AccountId { get; set; }

    /// <summary>
    /// Player account
    /// </summary>
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }
    
    /// <summary>
    /// Lootbox slot id
    /// </summary>
    public string SlotId { get; set; }

    /// <summary>
    /// True when lootbox is currently active
    /// </summary>
    public bool Active { get; set; }
    
    /// <summary>
    /// Lootbox is unlocking on specific level
    /// </summary>
    public int Level { get; set; }
    
    /// <summary>
    /// LootboxDef id
    /// </summary>
    public string LootboxId { get; set; }

    /// <summary>
    /// Counter used for speeding up lootbox opening
    /// </summary>
    public int InstantOpenCount { get; set; }
    
    /// <summary>
    /// Datetime for finishing lootbox opening
    /// </summary>
    public DateTime EndTime { get; set; }
    
    /// <summary>
    /// Every state below depends on this, so an empty string and null are treated the same.
    /// </summary>
    public bool IsEmpty() => string.IsNullOrEmpty(LootboxId);
    public bool IsLocked() => !Active && !IsEmpty();
    /// <summary>
    /// Openable exactly at EndTime: serverTime equal to EndTime counts as done, not unlocking.
    /// </summary>
    public bool IsOpenable(DateTime serverTime) => Active && !IsEmpty() && serverTime >= EndTime;
    public bool IsUnlocking(DateTime serverTime) => Active && !IsEmpty() && serverTime < EndTime;

    /// <summary>
    /// Only a locked box with a known open time gets a new end time; all other cases return the
    /// stored EndTime.
    /// </summary>
    public DateTime GetEndTime(DateTime serverTime, int? openTime)
    {
        if (!Active && !IsEmpty() && openTime != null)
        {
            // openTime is in minutes, e.g. 90 at 12:00 gives 13:30.
            return serverTime.AddMinutes((double)openTime);
        }

        return EndTime;
    }

    /// <summary>
    /// Function that convert instance to EarnedLootboxCloudData
    /// </summary>
    /// <returns></returns>
    public EarnedLootboxCloudData CreateCloudData()
    {
        return new EarnedLootboxCloudData()
        {
            AccountId = AccountId,
            SlotId = SlotId,
            EndTime = EndTime,
            Level = Level,
            LootboxId = LootboxId,
            Active = Active,
            InstantOpenCount = InstantOpenCount
        };
    }
}
