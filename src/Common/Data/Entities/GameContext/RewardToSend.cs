/*
 * Defines the database row for a reward queued for an account, with a send status and its rewards
 * held both as a string array and a JSON string, plus a DTO for one reward item.
 */
namespace Common.Data.Entities.GameContext;

using Common;
using System.ComponentModel.DataAnnotations;

public class RewardToSend
{
    [Key]
    public int Id { get; set; }

    public string[]? Rewards { get; set; }

    public EnumTransactionType TransactionType { get; set; }
    /// <summary>
    /// RewardsJson is a separate property from Rewards, and nothing here keeps the two in step.
    /// </summary>
    public string RewardsJson { get; set; }

    public EnumRewardSendStatus Status { get; set; }

    public string AccountId { get; set; }

    public string EventId { get; set; }

    public DateTime UtcCreated { get; set; }

    public DateTime UtcRewardTime { get; set; }

    public bool IsGuestUser { get; set; }
}

public class RewardDto
{
    // Item Name Or QC
    public string Item { get; set; }
    public decimal Quantity { get; set; }
    public EnumRewardType Type { get; set; }
}
