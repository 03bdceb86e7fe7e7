/*
 * Request naming the event and the daily mission whose reward is being collected.
 */
namespace Common.Dto;

public class CollectBattlePassDailyMissionRewardRequest
{
    public string EventId { get; set; }
    public string MissionId { get; set; }
}
