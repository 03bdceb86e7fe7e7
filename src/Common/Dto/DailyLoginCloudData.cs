/*
 * One player's progress in a daily login event: the current day and the collected free and paid
 * rewards stored as strings. It also holds the last login time and the paid and completed flags.
 */
namespace Common.Dto;

public class DailyLoginCloudData
{
    public string EventId { get; set; }
    public int ActualDay { get; set; }
    public string CollectedFreeRewards { get; set; }
    public string CollectedPaidRewards { get; set; }
    public DateTime LasLoginDate { get; set; }
    public bool IsPaid { get; set; }
    public bool IsCompleted { get; set; }
}
