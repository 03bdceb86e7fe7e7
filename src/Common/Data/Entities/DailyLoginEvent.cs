using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;
using Common.Dto;

namespace Common.Data.Entities;

/// <summary>
/// One row per account and event; ActualDay and the collected-day lists are what the client sees
/// through CreateCloudData.
/// </summary>
public class DailyLoginEvent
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
    /// Current day of the event that the player is eligible for
    /// </summary>
    public int ActualDay { get; set; }
    
    /// <summary>
    /// Comma separated string with day numbers that can be collected like 1,3,5
    /// </summary>
    public string CollectedFreeRewards { get; set; }
    
    /// <summary>
    /// Comma separated string with day numbers that can be collected like 1,3,5
    /// </summary>
    public string CollectedPaidRewards { get; set; }
    
    /// <summary>
    /// Last login date, used for reseting actual day to 1
    /// </summary>
    public DateTime LastLoginDate { get; set; }
    
    /// <summary>
    /// True if event has been purchased using RealWorldCurrency
    /// </summary>
    public bool IsPaid { get; set; }

    /// <summary>
    /// Checks wheter player has claimed all rewards
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// Function that convert instance to DailyLoginCloudData
    /// </summary>
    /// <returns></returns>
    public DailyLoginCloudData CreateCloudData()
    {
        // LastLoginDate is mapped to the cloud field spelled LasLoginDate; renaming either side
        // breaks this copy.
        return new DailyLoginCloudData()
        {
            EventId = EventId,
            ActualDay = ActualDay,
            CollectedFreeRewards = CollectedFreeRewards,
            CollectedPaidRewards = CollectedPaidRewards,
            LasLoginDate = LastLoginDate,
            IsPaid = IsPaid,
            IsCompleted = IsCompleted
        };
    }

    /// <summary>
    /// Static function that creates new DailyLoginEvent.
    /// Currently there is only one Daily Login event, in the future there could be multiple events.
    /// </summary>
    /// <param name="accountId">Player account Id</param>
    /// <param name="eventId">Daily Login Event Id</param>
    /// <returns></returns>
    public static DailyLoginEvent Create(string accountId, string eventId)
    {
        // A fresh event starts on day 1 with nothing collected; the collected lists stay null
        // rather than empty until a reward is claimed.
        return new DailyLoginEvent
        {
            AccountId = accountId,
            EventId = eventId,
            ActualDay = 1,
            LastLoginDate = DateTime.UtcNow,
            IsCompleted = false,
        };
    }
}
