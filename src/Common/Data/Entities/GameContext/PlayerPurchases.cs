/*
 * Holds purchase totals for an account (PurchasesCount, PurchasesAmount and LastPurchaseDate)
 * alongside an optional Item, an optional Date, and the operation and transaction types.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class PlayerPurchases
    {
        public int Id { get; set; }
        public string AccountId {  get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }

        public string? Item { get; set; }
        /// <summary>
        /// A nullable DateOnly, while LastPurchaseDate keeps a full DateTime.
        /// </summary>
        public DateOnly? Date { get; set; }
        public int PurchasesCount { get; set; }
        public decimal PurchasesAmount { get; set; }
        public DateTime LastPurchaseDate { get; set; }
        public EnumOperationType OperationType { get; set; }
        public EnumTransactionType TransactionType { get; set; }
    }
}
