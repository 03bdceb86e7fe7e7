/*
 * Holds one date's install counts, plus figures for tutorial, practice match, bot match and
 * retention at D1, D3, D7 and D30, both for all accounts and for paid accounts.
 */
namespace Common.Dto.ReportWorkers;

public class RetentionReport
{
    public DateOnly Date { get; set; }
    public int NewAccounts { get; set; }
    public int PaidInstalls { get; set; }
    public int OrganicInstalls { get; set; }
    public int UnattributedInstalls { get; set; }
    /// <summary>
    /// Each Percentage property has a counterpart without the suffix further down, for example
    /// D7RetentionPercentage and D7Retention. Nothing here computes one from the other, so the code
    /// that fills the report has to keep them consistent.
    /// </summary>
    public decimal TutorialCompletionPercentage { get; set; }
    public decimal PracticeMatchCompletionPercentage { get; set; }
    public decimal BotMatchesCompletionPercentage { get; set; }
    public decimal D1RetentionPercentage { get; set; }
    public decimal D3RetentionPercentage { get; set; }
    public decimal D7RetentionPercentage { get; set; }
    public decimal D30RetentionPercentage { get; set; }
    public decimal D1PaidRetentionPercentage { get; set; }
    public decimal D3PaidRetentionPercentage { get; set; }
    public decimal D7PaidRetentionPercentage { get; set; }
    public decimal D30PaidRetentionPercentage { get; set; }
    public decimal TutorialCompletion { get; set; }
    public decimal PracticeMatchCompletion { get; set; }
    public decimal BotMatchesCompletion { get; set; }
    public decimal D1Retention { get; set; }
    public decimal D3Retention { get; set; }
    public decimal D7Retention { get; set; }
    public decimal D30Retention { get; set; }
    public decimal D1PaidRetention { get; set; }
    public decimal D3PaidRetention { get; set; }
    public decimal D7PaidRetention { get; set; }
    public decimal D30PaidRetention { get; set; }
}
