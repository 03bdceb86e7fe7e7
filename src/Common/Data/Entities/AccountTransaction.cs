/*
 * Ledger row for an account operation, with type, status, timestamps, optional NFT and character
 * links, free-form parameters and its child operations.
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Common.Data.Entities
{
    public class AccountTransaction
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Not generated here, so it stays Guid.Empty unless the creator sets it.
        /// </summary>
        public Guid OId { get; set; }

        public EnumTransactionType Type { get; set; }
        
        public EnumTransactionStatus Status { get; set; }

        public string Description { get; set; }

        public DateTime UtcCreated { get; set; }

        public DateTime UtcChanged { get; set; }

        public string AccountId { get; set; }

        public string NftId { get; set; }

        public int? CharacterId { get; set; }

        /// <summary>
        /// Left out of Newtonsoft serialization so the character graph is not written; CharacterId
        /// is still written.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("CharacterId")]
        public Character Character { get; set; }

        public string Message { get; set; }

        public string Param1 { get; set; }

        public string Param2 { get; set; }

        public string Param3 { get; set; }
        
        public string Param4 { get; set; }

        /// <summary>
        /// Starts as an empty list so callers can add without a null check, and it is hidden from
        /// Newtonsoft JSON.
        /// </summary>
        [JsonIgnore]
        public List<Operation> Operations { get; set; } = new();
    }
}
