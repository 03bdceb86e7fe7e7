/*
 * A borrow of a lending offer by an account, with optional start and end times; the empty
 * CharacterBorrowInfo class sits alongside.
 */
using WelsaLor.Data.Entities;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class CharacterBorrow
    {
        [Key]
        public int Id { get; set; }

        public int LendingId { get; set; }
        /// <summary>
        /// Foreign key to the offer, whose CharacterBorrows list holds the same rows from the other
        /// side.
        /// </summary>
        [ForeignKey(nameof(LendingId))]
        public CharacterLendingOffer Lendign { get; set; }

        public DateTime? UtcStart { get; set; }

        public DateTime? UtcEnd { get; set; }

        public string AccountId { get; set; }

        [ForeignKey(nameof(AccountId))]
        [JsonIgnore]
        public PlayerAccount Account { get; set; }
    }

    internal class CharacterBorrowInfo
    {
    }
}
