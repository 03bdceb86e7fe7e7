/*
 * Progress in a daily video event, held as an event index and a current index.
 */
namespace Common.Dto;

public class DailyVideoCloudData
{
    public string EventId { get; set; }
    public int EventIndex { get; set; }
    public int ActualIndex { get; set; }
}
