/*
 * Records one player's part in a single match: links to the GameSession, PlayerAccount and
 * optional AccountLoadout, plus combat stats, placements, timing, rewards, weapons and character
 * MMR before and after. Each row ties one account to one game session through the two foreign
 * keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;

namespace WelsaLor.Data.Entities
{
    public class PlayerSession
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The attribute names the navigation property below, so the string must match that
        /// property's name.
        /// </summary>
        [ForeignKey("GameSession")]
        public long GameSessionId { get; set; }
        public GameSession GameSession { get; set; }
        [ForeignKey("PlayerAccount")]
        public string PlayerAccountId { get; set; }
        public PlayerAccount PlayerAccount { get; set; }
        /// <summary>
        /// System.Text.Json writes and reads Status by its enum name instead of its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Common.OnlineStatus Status { get; set; }
        public string UserSessionId { get; set; }
        public string CharacterID { get; set; }
        public int DamageReceived { get; set; }
        public int Deaths { get; set; }
        public bool HasFirstBlood { get; set; }
        public int TeamNumber { get; set; }
        public int TeamPlacement { get; set; }
        public int Placement { get; set; }
        public int VerkoNftsCount { get; set; }
        public bool IsCharacterAValidNft { get; set; }
        public List<int> KillStreaks { get; set; }

        public List<PlayerSessionWeapon> PlayerSessionWeapons { get; set; }

        /// <summary>
        /// Obsolete, so any use raises a compiler warning.
        /// </summary>
        [Obsolete]
        public decimal WinsPoints { get; set; }

        public string DisconnectReason { get; set; }
        public bool UsedEnergyLevel { get; set; }

        [Obsolete]
        public int XPGained { get; set; }

        public DateTime UtcStarted { get; set; }

        public DateTime UtcExpired { get; set; }

        /// <summary>
        /// Only the id is stored here, with no navigation to the Verko session.
        /// </summary>
        public long? VerkoSessionId { get; set; }

        public List<PlayerSessionReward> PlayerSessionRewards { get; set; }

        /// <summary>
        /// Nullable, so a session can exist without a loadout; nameof keeps the link correct across
        /// renames.
        /// </summary>
        [ForeignKey(nameof(AccountLoadout))]
        public int? AccountLoadoutId { get; set; }
        public AccountLoadout AccountLoadout { get; set; }

        public int Score { get; set; }
        public int CharacterMMRChange { get; set; }
        public int HealCount { get; set; }
        public int EnergyRegenerateCount { get; set; }
        public float AliveTime { get; set; }
        public float WalkDistance { get; set; }
        public int PreMatchCharacterMMR { get; set; }
        public int PostMatchCharacterMMR { get; set; }
    }
}
