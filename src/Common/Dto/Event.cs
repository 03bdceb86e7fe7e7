/*
 * Records for mission events and battle pass daily missions. The per-account rows track either an
 * event's reward flag or one mission's score and reward flag, and the daily battle pass rows also
 * record the Day the mission belongs to. BattlePassDailyMissionData has no account; it lists which
 * mission ids belong to an event on a given day.
 */
using System;

namespace Common.Dto {
    public class MissionEventCloudData {
        public string AccountId { get; set; }
        public string EventId { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }
    }
    
    public class MissionEventMissionCloudData {
        public string AccountId { get; set; }
        public string EventId { get; set; }
        public string MissionID { get; set; }
        public int Score { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }
    }

    public class BattlePassDailyMissionCloudData {
        public string AccountId { get; set; }
        public string EventId { get; set; }
        public DateTime Day { get; set; }
        public string MissionID { get; set; }
        public int Score { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }
    }

    public class BattlePassDailyMissionData {
        public string EventId { get; set; }
        public DateTime Day { get; set; }
        public System.Collections.Generic.List<string> MissionIds { get; set; }
    }
}
