/*
 * Holds a minimal account row for reports: the account id, UnityUserId and creation time.
 */
using Common.Data.Entities.GameContext;

namespace Common.Dto.ReportWorkers;

public class PlayerAccountsReportInfo
{
    public string AccountId { get; set; }
    public string UnityUserId { get; set; }
    public DateTime UtcCreated { get; set; }
}
