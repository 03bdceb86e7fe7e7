/*
 * Holds whether an account was rewarded in one mission event and when that last changed.
 * CreateCloudData copies the four scalar fields into MissionEventCloudData and leaves the Account
 * navigation out, so it need not be loaded.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class MissionEvent
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }

        public string EventId { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.MissionEventCloudData CreateCloudData()
        {
            return new Common.Dto.MissionEventCloudData
            {
                AccountId = AccountId,
                EventId = EventId,
                IsRewarded = IsRewarded,
                ChangedUTC = ChangedUTC

            };
        }
    }
}
