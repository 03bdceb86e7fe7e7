/*
 * Holds an account's score and reward flag for one mission inside a mission event, with its last
 * change time. CreateCloudData copies all six scalar fields into MissionEventMissionCloudData. The
 * Account navigation is not copied, so the call needs no loaded account.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class MissionEventMission
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string EventId { get; set; }
        public string MissionID { get; set; }
        public int Score { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.MissionEventMissionCloudData CreateCloudData()
        {
            return new Common.Dto.MissionEventMissionCloudData
            {
                AccountId = AccountId,
                EventId = EventId,
                Score = Score,
                MissionID = MissionID,
                IsRewarded = IsRewarded,
                ChangedUTC = ChangedUTC
            };
        }
    }
}
