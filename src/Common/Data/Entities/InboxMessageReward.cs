/*
 * Reward row tied to an inbox message through MessageId. It names an item and amount, or a reward
 * pool. CreateCloudData copies just those three fields into the client DTO.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Common.Dto;

namespace Common.Data.Entities;

public class InboxMessageReward
{
    [Key]
    public long Id { get; set; }
    public int MessageId { get; set; }
    /// <summary>
    /// JsonIgnore on the back-reference stops System.Text.Json from looping message to rewards to
    /// message when it serializes.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("MessageId")]
    public InboxMessage InboxMessage { get; set; }
    public string ItemId { get; set; }
    public int Amount { get; set; }
    public string RewardPoolId { get; set; } = null;

    /// <summary>
    /// Creates new instance of InboxMessageRewardCloudData from the current instance of InboxMessageReward
    /// </summary>
    /// <returns></returns>
    public InboxMessageRewardCloudData CreateCloudData()
    {
        return new InboxMessageRewardCloudData()
        {
            ItemId = ItemId,
            Amount = Amount,
            RewardPoolId = RewardPoolId
        };
    }
}
