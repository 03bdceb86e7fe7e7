/*
 * Stores one ban of an account: creation time, an optional end time and a manual-unban flag. The
 * reason is a lookup row referenced through ReasonId.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class AccountBan
    {
        [Key]
        public int Id { get; set; }
        public string AccountId { get; set; }
        public string? FreeText { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? EndAt { get; set; }
        public bool IsUnbannedManually { get; set; }

        /// <summary>
        /// Stored in a column named AccountBanReason rather than ReasonId.
        /// </summary>
        [Column("AccountBanReason")]
        public int ReasonId { get; set; }
        [ForeignKey(nameof(ReasonId))]
        public AccountBanReason? AccountBanReason { get; set; }

    }
}
