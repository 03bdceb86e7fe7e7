/*
 * Two per-account mastery records: a character's mastery level, and a score for one mastery
 * mission of that character. Each carries the UTC time it last changed.
 */
using System;

namespace Common.Dto {
    public class CharacterMasteryCloudData {
        public string AccountId { get; set; }
        public string CharacterId { get; set; }
        public int MasteryLevel { get; set; }
        public DateTime ChangedUTC { get; set; }
    }

    public class CharacterMasteryMissionCloudData {
        public string AccountId { get; set; }
        public string CharacterId { get; set; }
        public string MissionID { get; set; }
        public int Score { get; set; }
        public DateTime ChangedUTC { get; set; }
    }
}
