/*
 * Describes one scheduled event and works out where a server time falls in it. With PeriodHour
 * zero the event is a single window from StartTime to EndTime, and a null EndTime leaves it open.
 * Otherwise it repeats in back-to-back periods. GetActualEventIndex finds the current period, and
 * GetStartTime and GetEndTime derive its bounds. IsEnded, IsRunning, IsRunningOrComingSoon and
 * NotStarted compare the server time against those bounds.
 */
using System;

namespace Common.Dto.GameData;

public class EventCalendar : IGameData
{
    public const string TableName = "EventCalendar";
    public string EventType { get; set; }
    public string EventID { get; set; }
    public string NameID { get; set; }
    public string DescID { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public int ComingSoonHours { get; set; }
    public int MinCareerXP { get; set; }
    public bool IsEnabled { get; set; }
    public string EventSetupID { get; set; }
    public decimal PeriodHour { get; set; }
    public string ParentEventID { get; set; }

    /// <summary>
    /// Ended means the current window has started and its end is strictly before serverTime. A null
    /// end never counts as ended.
    /// </summary>
    public bool IsEnded(DateTime serverTime)
    {
        var endTime = GetEndTime(serverTime);
        var startTime = GetStartTime(serverTime);
        
        return (startTime < serverTime) && (endTime != null && endTime.Value < serverTime);
    }

    /// <summary>
    /// Both bounds count as running: a start or end equal to serverTime gives true. A null end
    /// means no end.
    /// </summary>
    public bool IsRunning(DateTime serverTime)
    {
        var endTime = GetEndTime(serverTime);
        var startTime = GetStartTime(serverTime);
        
        return (startTime <= serverTime) && (endTime == null || endTime.Value >= serverTime);
    }
    
    /// <summary>
    /// Moves the start back by ComingSoonHours; for example, a start at 12:00 with ComingSoonHours
    /// 6 gives true from 06:00 on.
    /// </summary>
    public bool IsRunningOrComingSoon(DateTime serverTime)
    {
        var endTime = GetEndTime(serverTime);
        var startTime = GetStartTime(serverTime);
        
        return (startTime.AddHours(-ComingSoonHours) <= serverTime) && (endTime == null || endTime.Value >= serverTime);
    }

    public bool NotStarted(DateTime serverTime)
    {
        var startTime = GetStartTime(serverTime);
        
        return startTime > serverTime;
    }

    /// <summary>
    /// Counts whole periods since StartTime, truncated. For example, StartTime 00:00, PeriodHour 24
    /// and serverTime 10:00 next day give 34 / 24 = 1.41, so index 1. Times before StartTime and a
    /// zero period give 0.
    /// </summary>
    public int GetActualEventIndex(DateTime serverTime)
    {
        if (serverTime < StartTime || PeriodHour == decimal.Zero) return 0;
        
        var totalEvents = (serverTime - StartTime).TotalHours / (float) PeriodHour;
        return (int) totalEvents;
    }

    public DateTime GetStartTime(DateTime serverTime)
    {
        if (PeriodHour == decimal.Zero) return StartTime;
        var actualEventIndex = GetActualEventIndex(serverTime);
        // With index 1 and PeriodHour 24, the current start is StartTime plus 24 hours.
        return StartTime.AddHours((double)(actualEventIndex * PeriodHour));
    }

    public DateTime? GetEndTime(DateTime serverTime)
    {
        if (PeriodHour == decimal.Zero) return EndTime;
        
        var actualPartialStartTime = GetStartTime(serverTime);
        // Each period ends where the next one starts, one PeriodHour after its own start.
        var actualPartialEndTime = actualPartialStartTime.AddHours((double)PeriodHour);

        // Once the current period starts after EndTime, the fixed EndTime is returned, so IsEnded
        // sees an end in the past.
        if (EndTime != null && EndTime < actualPartialStartTime)
        {
            // return the last event end time 
            return EndTime;
        }

        return actualPartialEndTime;
    }

    public bool HasCareerPoint(int careerPoint)
    {
        return MinCareerXP <= careerPoint;
    }

    public string GetEventSetupID()
    {
        return EventSetupID;
    }

    /// <summary>
    /// Seeds Random from the current period's start ticks plus its index, so every call within one
    /// period gets the same seed and sequence. It reads DateTime.UtcNow itself rather than taking a
    /// server time.
    /// </summary>
    public Random GetSetupRandom()
    {
        var actualIndex = GetActualEventIndex(DateTime.UtcNow);
        var actualPartialStartTime = GetStartTime(DateTime.UtcNow);
        return new Random((int) ((actualPartialStartTime.Ticks) + actualIndex));
    }
    
    /// <summary>
    /// Stat entries grouped by SetupID, with StatValue held as a string whatever StatType is.
    /// </summary>
    public class Setup : IGameData
    {
        public const string TableName = "EventCalendar.Setup2";
        public string SetupID { set; get; }
        public string StatType { set; get; }
        public string StatValue { set; get; }
    }
}
