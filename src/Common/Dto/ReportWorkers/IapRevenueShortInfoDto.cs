/*
 * Holds an amount with its campaign and flags. Here Platform is an EnumPlatform, whereas
 * AdRevenueShortInfoDto stores it as a string.
 */
using Common;

namespace Common.Dto.ReportWorkers;

public class IapRevenueShortInfoDto
{
    public decimal AmountUsd { get; set; }
    public string Campaign { get; set; }
    public bool IsOrganic { get; set; }
    public bool IsD30Made { get; set; }
    public EnumPlatform Platform { get; set; }
}
