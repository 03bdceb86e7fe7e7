/*
 * Configured report query settings: dimensions, metrics, format, country code format, time
 * breakdown and a DaysToReport span held as a double.
 */
namespace Common.Dto.Singular;

public class ReportQueryParamsConfiguration
{
    public List<string> Dimensions { get; set; }
    public List<string> Metrics { get; set; }
    public string Format { get; set; }
    public string CountryCodeFormat { get; set; }
    public string TimeBreakdown { get; set; }
    public double DaysToReport { get; set; }
}
