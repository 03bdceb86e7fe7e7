/*
 * Stores an IAPTransaction: an optional link to an Operation through OperationId, the currency
 * amount, receipt and external ID, the platform, an integer Status and a Message.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class IAPTransaction
    {
        /// <summary>
        /// Id becomes the key by EF naming convention, since no attribute marks it.
        /// </summary>
        public int Id { get; set; }
        public int? OperationId { get; set; }
        [ForeignKey("OperationId")]
        public Operation? Operation { get; set; }
        public string? Currency { get; set; }
        public decimal CurrencyAmount { get; set; }
        public string? Receipt { get; set; }
        public string? ExternalTransactionId { get; set; }
        public EnumPlatform PlatformType { get; set; }
        public int Status { get; set; }
        public string? Message { get; set; }
    }
}
