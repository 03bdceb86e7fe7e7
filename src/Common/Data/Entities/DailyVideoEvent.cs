using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using Common.Dto;

namespace Common.Data.Entities;

/// <summary>
/// Tracks one account's progress in a daily video event; EventIndex marks which event period
/// ActualIndex belongs to.
/// </summary>
public class DailyVideoEvent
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
    /// Player event index, used for reset. Incremented on each event day change.
    /// </summary>
    public int EventIndex { get; set; }
    
    /// <summary>
    /// Current day of the event.
    /// </summary>
    public int ActualIndex { get; set; }

    /// <summary>
    /// Function that convert instance to DailyVideoCloudData
    /// </summary>
    /// <returns></returns>
    public DailyVideoCloudData CreateCloudData()
    {
        return new DailyVideoCloudData()
        {
            EventId = EventId,
            ActualIndex = ActualIndex,
            EventIndex = EventIndex,
        };
    }

    /// <summary>
    /// Read-only view: a stored index from an older period counts as 1 without changing the row.
    /// </summary>
    public int GetActualIndex(int eventIndex)
    {
        if (eventIndex != EventIndex)
        {
            return 1;
        }

        return ActualIndex;
    }

    /// <summary>
    /// Call before changing ActualIndex so progress from a previous period is not carried over.
    /// </summary>
    public void CheckReset(int eventIndex)
    {
        if (EventIndex != eventIndex)
        {
            ActualIndex = 1;
            // Stored after ActualIndex so later calls with the same index leave progress
            // untouched.
            EventIndex = eventIndex;    
        }
    }
    
    /// <summary>
    /// Static function that creates new DailyVideoEvent.
    /// </summary>
    /// <param name="accountId">Player account Id</param>
    /// <param name="eventId">Daily Login Event Id</param>
    /// <param name="eventIndex">Daily Video Event index</param>
    /// <returns></returns>
    public static DailyVideoEvent Create(string accountId, string eventId, int eventIndex)
    {
        // New rows start at index 1, matching what GetActualIndex reports after a reset.
        return new DailyVideoEvent
        {
            AccountId = accountId,
            EventId = eventId,
            EventIndex = eventIndex,
            ActualIndex = 1
        };
    }
}
