/*
 * One account's score, losses and reward flag in a challenge event, with the UTC time of the last
 * change.
 */
using System;

namespace Common.Dto {
    public class ChallengeEventCloudData {
        public string AccountId { get; set; }
        public string EventId { get; set; }
        public int Score { get; set; }
        public int Losses { get; set; }
        public bool IsRewarded { get; set; }

        public DateTime ChangedUTC { get; set; }
    }
}
