using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using Common.Dto;

namespace Common.Data.Entities;

/// <summary>
/// Per-account game mode event state; EventIndex marks which reset period the shard count and
/// reward flag belong to.
/// </summary>
public class GameModeEvent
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
    /// Event id
    /// </summary>
    public string EventId { get; set; }

    /// <summary>
    /// Event reset index
    /// </summary>
    public int EventIndex { get; set; }
    
    /// <summary>
    /// Flag
    /// </summary>
    public bool IsRewardCollected { get; set; }
    
    /// <summary>
    /// Counter for game mode shards
    /// </summary>
    public int ShardsCollected { get; set; }

    /// <summary>
    /// Created CloudData instance
    /// </summary>
    /// <returns></returns>
    public GameModeEventCloudData CreateCloudData()
    {
        return new GameModeEventCloudData()
        {
            EventId = EventId,
            IsRewardCollected = IsRewardCollected,
            ShardsCollected = ShardsCollected,
            EventIndex = EventIndex
        };
    }

    /// <summary>
    /// Outdated rows read as not collected, so a new period reopens the reward before CheckReset
    /// runs.
    /// </summary>
    public bool IsRewardCollectedSafe(int eventIndex)
    {
        if (eventIndex != EventIndex)
        {
            return false;
        }

        return IsRewardCollected;
    }

    /// <summary>
    /// Shards from an earlier period read as 0 without changing the stored count.
    /// </summary>
    public int GetShardsCollected(int eventIndex)
    {
        if (eventIndex != EventIndex)
        {
            return 0;
        }

        return ShardsCollected;
    }

    /// <summary>
    /// Reset status of this event to turn off reward claim and shards counter
    /// </summary>
    /// <param name="eventIndex"></param>
    public void CheckReset(int eventIndex)
    {
        // Both counters clear together with the index update, so a row is never half reset.
        if (EventIndex != eventIndex)
        {
            ShardsCollected = 0;
            IsRewardCollected = false;
            EventIndex = eventIndex;
        }
    }
}
