/*
 * Stores an account's match tallies for an event and event setup: Total, Won, Lost, Draw and
 * Completed counts.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class PlayerSessionStat
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// AccountId is nullable, so a row can exist without a linked account.
        /// </summary>
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string? AccountId { get; set; }
        public string? EventId { get; set; }
        public string? EventSetupId { get; set; }
        public int Total { get; set; }
        public int Won { get; set; }
        public int Lost { get; set; }
        public int Draw { get; set; }
        public int Completed { get; set; }
    }
}
