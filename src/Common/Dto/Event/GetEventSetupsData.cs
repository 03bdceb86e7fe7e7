/*
 * Returns an event id together with its list of setups and the time they were last updated.
 */
using System;
using System.Collections.Generic;
using static Common.Dto.GameData.EventCalendar;

namespace Common.Dto.Event;

public class GetEventSetupsData
{
    public string? EventId { get; set; }
    public List<Setup>? EventSetups { get; set; }
    public DateTime LastUpdated { get; set; }
}
