/*
 * Per-event battle pass state for one player: the premium flags and flag value, and the collected
 * free, premium and paid tiers, each stored as a string. It also keeps token energy and collection
 * counters, the time of the last token update, and extra tokens used.
 */
namespace Common.Dto;

public class BattlePassCloudData
{
    public string EventId { get; set; }
    public bool IsPremium { get; set; }
    public bool IsPremium2 { get; set; }
    public int PremiumFlag { get; set; }
    public string CollectedPremiumTiers { get; set; }
    public string CollectedFreeTiers { get; set; }
    public string CollectedPaidTiers { get; set; }
    public int TokenEnergy { get; set; }
    public int TokenCollected { get; set; }
    public DateTime? LastTokenUpdate { get; set; }
    public int ExtraTokenUsed { get; set; }
}
