/*
 * Per-account, per-event arena record that holds a leaderboard score and reward flags. It has a
 * factory for a fresh entry and a copier into the ArenaCloudData transfer shape.
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class AccountArena
    {
        [Key]
        public int Id { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// AccountId holds the key, and this property is its EF Core navigation.
        /// </summary>
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string EventId { get; set; }

        public int LeaderboardScore { get; set; }

        public bool IsRewarded { get; set; }

        public bool IsPremium { get; set; }

        public bool IsRewardShowed { get; set; }

        public DateTime ChangeTime { get; set; }

        /// <summary>
        /// Copies every scalar field one for one. The Account navigation is not carried over, so
        /// the result needs no loaded relation.
        /// </summary>
        public ArenaCloudData CreateArenaCloudData()
        {
            return new ArenaCloudData()
            {
                Id = Id,
                AccountId = AccountId,
                EventId = EventId,
                LeaderboardScore = LeaderboardScore,
                IsRewarded = IsRewarded,
                IsRewardShowed = IsRewardShowed,
                IsPremium = IsPremium,
                ChangeTime = ChangeTime,
            };
        }
        
        /// <summary>
        /// Starts an entry with zero score, no reward and no premium, stamped with the current UTC
        /// time. Id stays 0, which EF Core treats as unset for a generated key.
        /// </summary>
        public static AccountArena CreateArena(string accountId, string eventID)
        {
            return new AccountArena()
            {
                AccountId = accountId,
                EventId = eventID,
                LeaderboardScore = 0,
                IsRewarded = false,
                IsRewardShowed = false,
                IsPremium = false,
                ChangeTime = DateTime.UtcNow
            };
        }
    }
}
