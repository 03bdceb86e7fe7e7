/*
 * Maps an ItemId, the primary key, to a TokenId, Collection and token type, so each item has at
 * most one such row.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    public class BlockchainItem
    {
        [Key]
        public string ItemId { get;set; }
        public string? TokenId { get; set; }
        public string? Collection { get; set; }
        public EnumBlockchainTokenType TokenType { get; set; }
    }
}
