using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace Common.Data.Entities;

/// <summary>
/// Represents a unit of work, operation of transferring digital assets from/to game and the Playfab 
/// </summary>
public class Operation
{
    /// <summary>
    /// OId gives a second identifier besides the database key Id.
    /// </summary>
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// An alternative identifier
    /// </summary>
    public Guid OId { get; set; }

    /// <summary>
    /// Foreignkey to AccountTransaction
    /// </summary>
    public int TransactionId { get; set; }

    /// <summary>
    /// Foreign key to AccountTransaction
    /// </summary>
    [JsonIgnore]
    [ForeignKey("TransactionId")]
    public AccountTransaction Transaction { get; set; }

    /// <summary>
    /// Operation Type
    /// </summary>
    public EnumOperationType Type { get; set; }

    /// <summary>
    /// Exucution status, to process or processed
    /// </summary>
    public EnumOperationStatus Status { get; set; }

    /// <summary>
    /// Monetary value
    /// </summary>
    public decimal Value { get; set; } = 0;

    /// <summary>
    /// A game/playfab item related to operation
    /// E.g. CRT, skin 
    /// </summary>
    public string Item { get; set; }

    /// <summary>
    /// UTC date of creation
    /// </summary>
    public DateTime UtcCreated { get; set; }

    /// <summary>
    /// UTC date of last change
    /// </summary>
    public DateTime UtcChanged { get; set; }

    /// <summary>
    /// Operation free text description
    /// </summary>
    public string Decription { get; set; }

    /// <summary>
    /// Operation result record
    /// </summary>
    public string Result { get; set; }
}
