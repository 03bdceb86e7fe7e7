
/*
 * One row per date, source and campaign. Each of spend, paid installs, UA gross IAP revenue, UA ad
 * revenue, organic net revenue, and D30 IAP, ad and organic net revenue appears twice, once for
 * iOS and once for Android. Installs are decimals, like the money figures.
 */
namespace Common.Dto.Singular;

public class UaMonetizationCampaignReport
{
    public DateOnly Date { get; set; }
    public string Source { get; set; }
    public string Campaign { get; set; }
    public decimal IosSpend { get; set; }
    public decimal IosPaidInstalls { get; set; }
    public decimal IosUAGrossIAPRevenue { get; set; }
    public decimal IosUAAdRevenue { get; set; }
    public decimal IosOrganicNetRevenue { get; set; }
    public decimal IosD30IapNetRev { get; set; }
    public decimal IosD30AdRev { get; set; }
    public decimal IosD30OrganicNetRev { get; set; }
    public decimal AndroidSpend { get; set; }
    public decimal AndroidPaidInstalls { get; set; }
    public decimal AndroidUAGrossIAPRevenue { get; set; }
    public decimal AndroidUAAdRevenue { get; set; }
    public decimal AndroidOrganicNetRevenue { get; set; }
    public decimal AndroidD30IapNetRev { get; set; }
    public decimal AndroidD30AdRev { get; set; }
    public decimal AndroidD30OrganicNetRev { get; set; }
}
