/*
 * Holds one event's name, time, network, campaign and user id, with its payload kept as raw JSON
 * text.
 */
namespace Common.Dto.ReportWorkers;

public class ShortEventInfoDto
{
    public string EventName { get; set; }
    public DateTime UtcCreated { get; set; }
    public string Network { get; set; }
    public string Campaign { get; set; }
    public string UnityUserId { get; set; }
    public string EventJson { get; set; }
}
