/*
 * Progress on one daily battle pass mission for an account, event and day, with a score, a reward
 * flag and the last change time.
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class BattlePassDailyMission
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string EventId { get; set; }

        public DateOnly Day { get; set; }

        public string MissionID { get; set; }

        public int Score { get; set; }

        public bool IsRewarded { get; set; }

        public DateTime ChangedUTC { get; set; }

        /// <summary>
        /// Day is widened to a DateTime at midnight. Every other scalar field copies across, and
        /// the Account navigation is left out.
        /// </summary>
        public BattlePassDailyMissionCloudData CreateCloudData()
        {
            return new BattlePassDailyMissionCloudData()
            {
                AccountId = AccountId,
                EventId = EventId,
                Score = Score,
                Day = Day.ToDateTime(TimeOnly.MinValue),
                MissionID = MissionID,
                IsRewarded = IsRewarded,
                ChangedUTC = ChangedUTC
            };
        }
    }
}
