/*
 * Records one impression keyed by the ImpressionId string, with its UTC date, account, platform
 * and version, and client data: Bs, CheatFlags, fingerprint, UnityUserId.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class HomeScreenImpression
    {
        [Key]
        public string ImpressionId { get; set; }
        public DateTime UtcDate { get; set; }
      
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string AccountId { get; set; }
        
        public string? Platform { get; set; }
        public string? Version { get; set; }
        public long Bs { get; set; }
        public long CheatFlags { get; set; }
        /// <summary>
        /// Nullable, so a row can leave fingerprint validity unrecorded, as distinct from false.
        /// </summary>
        public bool? IsFingerprintValid { get; set; }
        public string? Fingerprint { get; set; }
        public string? UnityUserId { get; set; }
    }
}
