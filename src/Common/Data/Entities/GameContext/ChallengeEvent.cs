/*
 * Holds an account's progress in one challenge event: score, losses, whether it was rewarded and
 * when it last changed. CreateCloudData copies all six stored fields into ChallengeEventCloudData
 * and leaves out the Account navigation, so the account need not be loaded.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class ChallengeEvent
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string EventId { get; set; }
        public int Score { get; set; }
        public int Losses { get; set; }
        public bool IsRewarded { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.ChallengeEventCloudData CreateCloudData()
        {
            return new Common.Dto.ChallengeEventCloudData
            {
                AccountId = AccountId,
                EventId = EventId,
                Score = Score,
                Losses = Losses,
                IsRewarded = IsRewarded,
                ChangedUTC = ChangedUTC

            };
        }
    }
}
