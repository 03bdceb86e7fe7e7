/*
 * Per-account booster state: whether it is active, how many sessions remain, and the last session
 * id recorded for it.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class AccountBooster
    {
        [Key]
        public int Id { get; set; }

        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string BoosterId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Plain counter: nothing here decrements it or keeps it at or above zero.
        /// </summary>
        public int RemainingSessionsCount { get; set; }


        public string LastSessionId { get; set; }
    }
}
