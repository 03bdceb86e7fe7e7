/*
 * Request naming, by id, the mission event whose final reward is collected.
 */
namespace Common.Dto;

public class CollectMissionEventFinalRewardRequest
{
    public string EventId { get; set; }
}
