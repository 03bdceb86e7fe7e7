/*
 * Audit row for an item change on a user: the optional issuer, the target user, the item, the
 * quantity, a free-text note and the UTC time.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class ManageUserItemsHistory
    {
        [Key]
        public int Id { get; set; }

        public string? IssuerId { get; set; }
        [ForeignKey("IssuerId")]
        public PlayerAccount? Issuer { get; set; }

        public string UserId { get; set; }
        [ForeignKey("UserId")]
        public PlayerAccount? User { get; set; }
        
        public string ItemId { get; set; }
        /// <summary>
        /// Quantity is a string here, unlike AccountItem's decimal, so it has to be parsed before
        /// any arithmetic.
        /// </summary>
        public string Quantity { get; set; }
        public string? FreeText { get; set; }
        public DateTime UtcCreated { get; set; }
    }
}
