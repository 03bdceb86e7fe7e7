/*
 * One player's progress in a game mode event: shards collected, the event index, and whether its
 * reward was collected.
 */
namespace Common.Dto;

public class GameModeEventCloudData
{
    public string EventId { get; set; }
    public bool IsRewardCollected { get; set; }
    public int ShardsCollected { get; set; }
    public int EventIndex { get; set; }
}
