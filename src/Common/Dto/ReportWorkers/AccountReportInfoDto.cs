/*
 * Gathers one account's creation time, platform and attribution together with its Events, IapTxs
 * and AdRevenueTxs lists for reports. None of the three lists has an initializer, so each stays
 * null until it is set.
 */
using Common;

namespace Common.Dto.ReportWorkers;

public class AccountReportInfoDto
{
    public string AccountId { get; set; }
    public EnumPlatform AccountInitPlatform { get; set; }
    public DateTime UtcCreated { get; set; }
    public string UnityUserId { get; set; }
    public string Campaign { get; set; }
    public bool IsOrganic { get; set; }
    public List<ShortEventInfoDto> Events { get; set; }
    public List<IapRevenueShortInfoDto> IapTxs { get; set; }
    public List<AdRevenueShortInfoDto> AdRevenueTxs { get; set; }
}
