/*
 * Holds an event's setup list with its setup id, an optional event id, an enabled flag, a start
 * time, an optional end time and a last-update time.
 */
#nullable enable
using System;
using System.Collections.Generic;
using static Common.Dto.GameData.EventCalendar;

namespace Common.Dto.GameData;

public class RedisEventSetupValue 
{
    public List<Setup> EventSetups { get; set; }
    public string EventSetupID { get; set; }
    public string? EventID { get; set; }
    public bool IsEnabled { get; set; }
    
    public DateTime? EndTime { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime LastUpdated { get; set; }
}
