/*
 * One row per date, source and campaign, with paid installs, completions of the tutorial, practice
 * matches and bot matches, and D1, D3, D7 and D30 retention counts, all held as integers.
 */
using CsvHelper.Configuration.Attributes;

namespace Common.Dto.Singular;

public class RetentionAccountsByCampaign
{
    public DateOnly Date { get; set; }
    public string Source { get; set; }
    public string Campaign { get; set; }

    public int PaidInstalls { get; set; }
    
    public int TutorialCompletion { get; set; }
    public int PracticeMatchCompletion { get; set; }
    public int BotMatchesCompletion { get; set; }

    public int D1Retention { get; set; }

    public int D3Retention { get; set; }

    public int D7Retention { get; set; }

    public int D30Retention { get; set; }
}
