
/*
 * One row per date: paid and organic installs, Spend and SpendEUR, UA and organic net revenue, and
 * the D30 ROAS and D30 eROAS figures.
 */
namespace Common.Dto.Singular;

public class UaMonetizationDailyOverviewReport
{
    public DateOnly Date { get; set; }
    public decimal PaidInstalls { get; set; }
    public decimal OrganicInstalls { get; set; }
    public decimal Spend { get; set; }
    public decimal SpendEUR { get; set; }
    public decimal UANetRevenue { get; set; }
    public decimal OrganicNetRevenue { get; set; }
    public decimal D30ROAS { get; set; }
    public decimal D30eROAS { get; set; }
}
