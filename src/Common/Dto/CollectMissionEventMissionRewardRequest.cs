/*
 * Request naming the event and the single mission within it whose reward is collected.
 */
namespace Common.Dto;

public class CollectMissionEventMissionRewardRequest
{
    public string EventId { get; set; }
    public string MissionId { get; set; }
}
