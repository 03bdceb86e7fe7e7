/*
 * Holds one player's profile, lifetime stats, ranks, subscription, tutorial and login state, keyed
 * by a string account id. New builds a fresh account with its creation time set and its text
 * fields empty. HasVIPSubscription derives subscription status from VIPSubscriptionEndDate against
 * the current UTC clock. Navigations link the account to its player sessions, characters, stats,
 * milestones and last Verko session.
 */
using Common.Data.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Common;
using Common.Data.Entities.GameContext;

namespace WelsaLor.Data.Entities
{
    public class PlayerAccount
    {
        /// <summary>
        /// No generation attribute is set, so the caller supplies the id, as New does.
        /// </summary>
        [Key]
        public string AccountId { get; set; }

        public decimal Kill2DeathRatio { get; set; }
        public decimal FFAWin2LossRatio { get; set; }
        public int TotalKills_Rank { get; set; }
        public int OnevOneMode_Wins { get; set; }
        public int OnevOneMode_Wins_Rank { get; set; }
        public int TDNModeWins { get; set; }
        public int TDNModeWins_Rank { get; set; }
        public int FFAModeLosses { get; set; }
        public int FFAModeWins_Rank { get; set; }
        public DateTime? UtcCreated { get; set; }
        public DateTime? LastUtcLogin { get; set; }
        public DateTime? LastUtcUpdated { get; set; }
        public string Nickname { get; set; }
        public string NormilizedNickName { get; set; }
        public string AvatarUrl { get; set; }

        public string VerkoChecksum { get; set; }

        /// <summary>
        /// The property maps to the column LastVerkoSession; the foreign key below finds it by
        /// nameof, so renaming the property keeps the link intact.
        /// </summary>
        [Column("LastVerkoSession")]
        public long? LastVerkoSessionId { get; set; }

        [ForeignKey(nameof(LastVerkoSessionId))]
        public VerkoSession LastVerkoSession { get; set; }

        public int FFAModeWins { get; set; }
        public int GamesCount { get; set; }
        public int SessionsCount { get; set; }
        
        public decimal WinsPoints { get; set; }

        public string SelectedSpray { get; set; }

        /// <summary>
        /// True only when an end date exists and is strictly later than now in UTC; a null date or
        /// one equal to now gives false, so stored dates must be UTC for the comparison to hold.
        /// </summary>
        public bool HasVIPSubscription()
        {
            return VIPSubscriptionEndDate is not null && VIPSubscriptionEndDate > DateTime.UtcNow;
        }
        
        public virtual List<PlayerSession> PlayerSessions { get; set; }

        public int MaxCountToBorrow { get; set; }

        public List<AccountCharacter> Characters { get; set; }

        public int? LastBorrowedOfferId { get; set; }

        public int MMR { get; set; }
        public ulong? CompletedTutorials { get; set; }

        /// <summary>
        /// Declared nullable, so code reading it must allow for a missing list.
        /// </summary>
        public List<PlayerGamesCount>? PlayerGamesCounts { get; set; }

        public List<PlayerSessionStat> PlayerSessionStats { get; set; }
        public List<AccountMilestone> Milestones { get; set; }
        public bool HasInAppPurchase { get; set; }
        public int EarnedLootboxCount { get; set; }
        public int SelectedLoadOutId { get; set; }
        public string LastPremiumBattlePassId { get; set; }
        public DateTime? VIPSubscriptionEndDate { get; set; }
        public bool IsGuest { get; set; }
        public int NickNameChangeCount { get; set; }
        public bool FirstNickNameChanged { get; set; }
        public bool IsNFTOwner { get; set; }
        public string LanguageID { get; set; }
        public string Source { get; set; }
        public int TeamWins { get; set; }
        public int SoloWins { get; set; }
        public int TopArenaRank { get; set; }
        public int TotalKills { get; set; }
        public int TotalDeaths { get; set; }
        public int DaysPlayed { get; set; }
        public string Wallet { get; set; }
        public EnumLoginTypeFlags Logins { get; set; }

        /// <summary>
        /// Sets UtcCreated to now and the four text fields to empty strings rather than null. Every
        /// other member keeps its default: zero counts, false flags, and null dates and lists, so
        /// LastUtcLogin and Characters start null.
        /// </summary>
        public static PlayerAccount New(string accountId)
        {
            return new PlayerAccount
            {
                AccountId = accountId,
                UtcCreated = DateTime.UtcNow,
                Nickname = string.Empty,
                NormilizedNickName = string.Empty,
                AvatarUrl = string.Empty,
                VerkoChecksum = string.Empty
            };
        }
    }
}
