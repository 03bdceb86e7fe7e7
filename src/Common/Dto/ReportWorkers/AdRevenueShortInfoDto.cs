/*
 * Holds one ad revenue amount with its source, campaign, platform string and attribution flags.
 */
namespace Common.Dto.ReportWorkers;

public class AdRevenueShortInfoDto
{
    public string Source { get; set; }
    public string Campaign { get; set; }
    public string Platform { get; set; }
    public decimal AmountUsd { get; set; }
    public bool IsOrganic { get; set; }
    public bool IsD30Made { get; set; }
}
