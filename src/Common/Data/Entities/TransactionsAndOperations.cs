/*
 * Flattened transaction record with the account's nickname. The nested JsonOperation holds
 * operation fields with OId, Type and Status as strings rather than a Guid and enums.
 */
using System.Text.Json.Serialization;

namespace Common.Data.Entities;

public class TransactionsAndOperations
{
    public int Id { get; set; }
    public Guid OId { get; set; }
    /// <summary>
    /// Type and Status are written by System.Text.Json as enum member names.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumTransactionType Type { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EnumTransactionStatus Status { get; set; }

    public string Description { get; set; }

    public DateTime UtcCreated { get; set; }
    public string AccountId { get; set; }

    public string Nickname { get; set; }

    /// <summary>
    /// Nested row shaped like Operation's columns but with its result field named OperationResult,
    /// and with no reference to Operation here.
    /// </summary>
    public class JsonOperation
    {
        public int Id { get; set; }
        public string OId { get; set; }
        public string Type { get; set; } 
        public string Status { get; set; }
        public decimal Value { get; set; } 
        public string Item { get; set; }
        public DateTime UtcCreated { get; set; }
        public DateTime UtcChanged { get; set; }
        public string Description { get; set; }
        public string OperationResult { get; set; }
    }
}
