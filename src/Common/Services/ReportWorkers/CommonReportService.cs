/*
 * Builds report rows for player accounts, in-app purchases and ad revenue over a date range, plus
 * helpers for day lists, retention counts and USD conversion. GetPlayerAccountsToReportByDate
 * loads accounts and sets their Unity id maps, campaign and platform. Its output is the input for
 * both transaction methods, which read each account's UnityPlayerAccountMaps, UtcCreated,
 * Campaign, Source and IsOrganic. Each data method opens its own async scope and resolves its
 * database contexts there. Amounts are converted to USD with a per-day rate list supplied by the
 * caller.
 */
using WelsaLor.Data;
using Common.Data;
using Common.Data.Entities.GameContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Common.Data.Entities.SingularContext;

namespace Common.Services.ReportWorkers;

public class CommonReportService
{
    public static readonly decimal revenueMultiplier = 0.69m;
    public static readonly string iosPlatformStrLowerCase = "ios";
    public static readonly string androidPlatformStrLowerCase = "android";

    /// <summary>
    /// Each data method creates a fresh async scope from this factory, so the resolved contexts
    /// live only for one call.
    /// </summary>
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly ILogger<CommonReportService> Logger;

    public CommonReportService(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory)
    {
        ScopeFactory = scopeFactory;
        Logger = loggerFactory.CreateLogger<CommonReportService>();
    }

    /// <summary>
    /// Returns one DateOnly per day, starting at startDate's date. The count is 1 plus the whole
    /// days in endDate minus startDate, so time of day matters: a start at 10:00 and an end two
    /// calendar days later at 09:00 gives Days = 1 and only two dates. An end more than a day
    /// before the start makes the count negative, and Enumerable.Range throws.
    /// </summary>
    public List<DateOnly> GetDatesOnlyToReport(DateTime startDate,
        DateTime endDate)
    {
        DateOnly startDateOnly = DateOnly.FromDateTime(startDate);

        return Enumerable
            .Range(0, 1 + endDate.Subtract(startDate).Days)
            .Select(startDateOnly.AddDays)
            .ToList();
    }

    /// <summary>
    /// The match ignores case because of ToLower. Any other value throws, which aborts the whole
    /// calling method, and a null platform fails on ToLower.
    /// </summary>
    public EnumPlatform ConvertStringPlatformToEnum(string platform)
    {
        switch (platform.ToLower())
        {
            case "android":
                return EnumPlatform.Android;
            case "ios":
                return EnumPlatform.IOs;
            default:
                throw new Exception($"[ConvertStringPlatformToEnum] Unsupported platform - {platform}");
        }
    }

    private string FACEBOOK_SOURCE = "Facebook";
    private string ORGANIC_SOURCE = "Organic";

    /// <summary>
    /// Sources are compared as exact, case-sensitive strings.
    /// </summary>
    public bool IsPaidSource(string source) => source == FACEBOOK_SOURCE;
    public bool IsOrganicSource(string source) => source == ORGANIC_SOURCE;
    /// <summary>
    /// Anything that is neither label counts as unattributed, including null and differently cased
    /// values.
    /// </summary>
    public bool IsUnattributedSource(string source) => !IsOrganicSource(source) && !IsPaidSource(source);


    /// <summary>
    /// Counts accounts in accountsToCheck with at least one home screen impression at or after
    /// their start date plus day days. Accounts missing from homeScreenImpsByAccountId are not
    /// counted. Any failure is logged and returns 0, which looks the same as no retention.
    /// </summary>
    public int GetAccountsRetentionByDay(int day,
        Dictionary<string, IEnumerable<DateTime>> homeScreenImpsByAccountId,
        Dictionary<string, DateTime> accountsToCheck)
    {
        try
        {
            if (accountsToCheck.Count == 0)
            {
                return 0;
            }

            var accountIdsWithRetentions = accountsToCheck
                .Where(x => homeScreenImpsByAccountId.ContainsKey(x.Key))
                .Select(x =>
                {
                    var accountId = x.Key;
                    var date = x.Value.Date;

                    // The threshold starts from midnight of the stored date, not its time. For a
                    // value at 15:00 and day = 1, an impression at 00:30 the next day already
                    // counts.
                    var thresholdDate = date.AddDays(day);

                    return
                    (
                        AccountId: accountId,
                        ThresholdDate: thresholdDate
                    );
                })
                .Where(x => homeScreenImpsByAccountId[x.AccountId].Any(xx => xx >= x.ThresholdDate));
            // Count runs the lazy query here, inside the try, so exceptions from the lookups are
            // caught below.
            return accountIdsWithRetentions.Count();
        }
        catch (Exception ex)
        {
            Logger.LogError($"[GetAccountsRetentionByDay] Failed {ex}");
            return 0;
        }
    }


    /// <summary>
    /// Filled by GetPlayerAccountsToReportByDate. Campaign, IsOrganic, PlatformType and the maps
    /// are set after the database query, in memory.
    /// </summary>
    public class PlayerAccountReportCommonDto
    {
        public string AccountId { get; set; }

        public DateTime UtcCreated { get; set; }

        public string Source { get; set; }

        public string Campaign { get; set; }

        public bool IsOrganic { get; set; }

        public ulong? CompletedTutorials { get; set; }

        public EnumPlatform PlatformType { get; set; }

        public List<UnityPlayerAccountMap> UnityPlayerAccountMaps { get; set; }
    }


    /// <summary>
    /// One row per successful purchase. Source, Campaign and IsOrganic come from the owning
    /// account, not from the purchase.
    /// </summary>
    public class IapTransactionReportCommonDto
    {
        public string AccountId { get; set; }

        public DateTime UtcCreated { get; set; }

        public string Currency { get; set; }
        public decimal CurrencyAmount { get; set; }
        public decimal AmountUsd { get; set; }

        public string Source { get; set; }

        public string Campaign { get; set; }

        public bool IsOrganic { get; set; }

        /// <summary>
        /// True when the purchase is at or before 30 days after the account's UtcCreated.
        /// </summary>
        public bool IsD30Made { get; set; }

        public int Status { get; set; }

        public EnumPlatform PlatformType { get; set; }
    }

    /// <summary>
    /// Has no account id. Source, campaign and platform come from the ad revenue row itself, and
    /// IsD30Made is measured from the earliest map creation for its Unity id.
    /// </summary>
    public class AdRevenueTransactionReportCommonDto
    {
        public DateTime UtcCreated { get; set; }

        public string Currency { get; set; }
        public decimal CurrencyAmount { get; set; }
        public decimal AmountUsd { get; set; }

        public string Source { get; set; }

        public string Campaign { get; set; }

        public bool IsOrganic { get; set; }
        public bool IsD30Made { get; set; }

        public EnumPlatform PlatformType { get; set; }
    }

    public async Task<List<PlayerAccountReportCommonDto>> GetPlayerAccountsToReportByDate
    (
        DateTime startDate,
        DateTime endDate,
        CancellationToken cancellationToken = default
    )
    {
        await using (AsyncServiceScope scope = ScopeFactory.CreateAsyncScope())
        {
            var gameContext = scope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
            var analyticsContext = scope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();

            // Both range ends are inclusive. The Unity maps start empty so later code never sees
            // null before they are filled.
            List<PlayerAccountReportCommonDto> accounts = await gameContext.PlayerAccounts
                .AsNoTracking()
                .Where(x => x.UtcCreated.HasValue && x.UtcCreated >= startDate && x.UtcCreated <= endDate)
                .Select(x => new CommonReportService.PlayerAccountReportCommonDto
                {
                    AccountId = x.AccountId,
                    Source = x.Source,
                    UtcCreated = x.UtcCreated.Value,
                    CompletedTutorials = x.CompletedTutorials,
                    UnityPlayerAccountMaps = new List<UnityPlayerAccountMap>()
                })
                .ToListAsync(cancellationToken);

            // Returning here skips the following queries when no account was created in the range.
            if (accounts.Count == 0)
            {
                return new List<PlayerAccountReportCommonDto>();
            }

            List<string> accountIds = accounts.Select(x => x.AccountId).ToList();
           
            // All maps for the loaded accounts come in one query, and accountIds.Contains becomes
            // an IN filter.
            List<UnityPlayerAccountMap> unityPlayerAccountMaps = await gameContext.UnityPlayerAccountMaps
                .AsNoTracking()
                .Where(x => accountIds.Contains(x.AccountId))
                .ToListAsync(cancellationToken);

            List<string> unityIds = unityPlayerAccountMaps.Select(x => x.UnityUserID).Distinct().ToList();

            // Loads every event for these Unity ids, with no date filter. Fields are read from the
            // stored JSON by property name, and the results are kept in memory for the loop below.
            var events = await analyticsContext.SingularJsonEvents
                .AsNoTracking()
                .Where(x => unityIds.Contains(x.RawEvent.RootElement.GetProperty("user_id").GetString()))
                .Select(x => new
                {
                    UnityUserID = x.RawEvent.RootElement.GetProperty("user_id").GetString(),
                    EventCreationTimeUtc = x.RawEvent.RootElement.GetProperty("eventCreationTimeUtc").GetDateTime(),
                    EventName = x.RawEvent.RootElement.GetProperty("event_name").GetString(),
                    CampaignName = x.RawEvent.RootElement.GetProperty("tracker_campaign_name").GetString(),
                    Platform = x.RawEvent.RootElement.GetProperty("platform").GetString(),
                })
                .ToListAsync(cancellationToken);

            // Each account scans the full map and event lists, so the work grows with accounts
            // times rows.
            foreach (PlayerAccountReportCommonDto newAccount in accounts)
            {
                newAccount.UnityPlayerAccountMaps = unityPlayerAccountMaps.Where(x => x.AccountId == newAccount.AccountId).ToList();
                // Because unattributed means anything else, IsOrganic is true unless Source is
                // exactly the paid label.
                newAccount.IsOrganic = IsOrganicSource(newAccount.Source) || IsUnattributedSource(newAccount.Source);

                var unityAccountIds = newAccount.UnityPlayerAccountMaps.Select(x => x.UnityUserID).ToList();

                // The earliest event across all of the account's Unity ids decides its campaign
                // and platform.
                var theFirstEvent = events
                    .Where(x => unityAccountIds.Contains(x.UnityUserID))
                    .OrderBy(x => x.EventCreationTimeUtc)
                    .FirstOrDefault();

                // Without an event, Campaign stays null.
                if (theFirstEvent != null)
                {
                    newAccount.Campaign = theFirstEvent.CampaignName;
                    newAccount.PlatformType = ConvertStringPlatformToEnum(theFirstEvent.Platform);
                }
                else
                {
                    // There is no account in singular event for some accounts so to prevent error we need manually set platform
                    newAccount.PlatformType = EnumPlatform.Android;
                }
            }

            return accounts;
        }
    }

    public async Task<List<AdRevenueTransactionReportCommonDto>> GetAdRevenueTransactionsToReportInfo
    (
        List<PlayerAccountReportCommonDto> accounts,
        List<CurrencyRate> currencyRates,
        CancellationToken cancellationToken = default
    )
    {
        await using (AsyncServiceScope scope = ScopeFactory.CreateAsyncScope())
        {
            var analyticsContext = scope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();

            // An empty account list yields no ids and an empty result. A null list throws here.
            var unityIds = accounts.SelectMany(x => x.UnityPlayerAccountMaps).Select(x => x.UnityUserID).Distinct().ToList();
            // Sets a cutoff per Unity id: the earliest map creation plus 30 days. A map created at
            // 12:00 gives a cutoff of 12:00 thirty days later, inclusive. If one Unity id maps to
            // several accounts, the earliest map wins.
            var theEarliestUnityAccountMapCreatedD30ByUnityId = accounts
                .SelectMany(x => x.UnityPlayerAccountMaps)
                .GroupBy(x => x.UnityUserID)
                .ToDictionary(
                    x => x.Key,
                    y => y.OrderBy(yy => yy.DateCreatedUtc).First().DateCreatedUtc.AddDays(30)
                );

            // Loads all ad revenue rows for these ids, whatever their date.
            var adRevenueTransactions = await analyticsContext.AdRevenueTransactions
                .AsNoTracking()
                .Where(x => unityIds.Contains(x.UnityUserId))
                .ToListAsync(cancellationToken);

            // Each row's UnityUserId matched the filter ids, which are also the dictionary keys. A
            // row whose platform is not android or ios throws and aborts the whole list.
            return adRevenueTransactions
                .Select(x => new AdRevenueTransactionReportCommonDto
                {
                    UtcCreated = x.UtcCreated,
                    Currency = x.Currency,
                    CurrencyAmount = x.CurrencyAmount,
                    Campaign = x.Campaign,
                    PlatformType = ConvertStringPlatformToEnum(x.Platform),
                    Source = x.Network,
                    IsD30Made = x.UtcCreated <= theEarliestUnityAccountMapCreatedD30ByUnityId[x.UnityUserId],
                    IsOrganic = IsOrganicSource(x.Network) || IsUnattributedSource(x.Network),
                    AmountUsd = ConvertCurrencyAmountToUsd(
                        x.Currency, 
                        x.CurrencyAmount,
                        x.UtcCreated,
                        currencyRates),
                })
                .ToList();
        }
    }

    public async Task<List<IapTransactionReportCommonDto>> GetPlayerAccountIapTransactionsToReportInfo
    (
        List<PlayerAccountReportCommonDto> accounts,
        List<CurrencyRate> currencyRates,
        CancellationToken cancellationToken = default
    )
    {
        // Returning early avoids opening a scope and running a query with an empty id list.
        if (accounts == null || accounts.Count == 0)
        {
            return new List<IapTransactionReportCommonDto>();
        }
        

        await using (AsyncServiceScope scope = ScopeFactory.CreateAsyncScope())
        {
            var gameContext = scope.ServiceProvider.GetRequiredService<GameContextReadOnly>();

            var accountIds = accounts.Select(x => x.AccountId).ToList();
            // Only IAP rows with the successful receipt status are reported.
            int successfulReceiptStatusInt = (int)EnumReceiptValidationStatus.Successful;

            // Only purchases linked to an operation and a transaction are read, and the account id
            // and time come from that transaction.
            var iapTransactions = await gameContext.IAPTransactions
                .AsNoTracking()
                .Where(x => x.Operation != null
                   && x.Operation.Transaction != null
                   && x.Status == successfulReceiptStatusInt
                   && accountIds.Contains(x.Operation.Transaction.AccountId))
                .Select(x => new
                {
                    x.Operation.Transaction.AccountId,
                    x.Operation.Transaction.UtcCreated,
                    x.Currency,
                    x.CurrencyAmount,
                    x.Status,
                    Platform = x.PlatformType,
                })
                .ToListAsync(cancellationToken);

            // Grouping by account lets each account find its purchases with one lookup instead of
            // a scan.
            var accountsIapTransactions = iapTransactions
                .GroupBy(x => x.AccountId)
                .ToDictionary(x => x.Key, y => y.ToList());

            var iapTransactionsReport = new List<IapTransactionReportCommonDto>();

            foreach (var account in accounts)
            {
                // Accounts without purchases add nothing. An account id listed twice would add its
                // purchases twice.
                if (accountsIapTransactions.TryGetValue(account.AccountId, out var transactions))
                {
                    // Measured from account creation. An account created at 08:00 counts purchases
                    // up to 08:00 thirty days later.
                    var d30UtcTime = account.UtcCreated.AddDays(30);
                    var report = transactions
                        .Select(x => new IapTransactionReportCommonDto
                        {
                            AccountId = x.AccountId,
                            UtcCreated = x.UtcCreated,
                            Currency = x.Currency,
                            CurrencyAmount = x.CurrencyAmount,
                            Status = x.Status,
                            PlatformType = x.Platform,
                            Campaign = account.Campaign,
                            IsOrganic = account.IsOrganic,
                            Source = account.Source,
                            IsD30Made = x.UtcCreated <= d30UtcTime,
                            AmountUsd = ConvertCurrencyAmountToUsd(
                                    x.Currency, 
                                    x.CurrencyAmount, 
                                    x.UtcCreated,
                                    currencyRates),
                        })
                        .ToList();
                    
                    iapTransactionsReport.AddRange(report);
                }
            }

            return iapTransactionsReport;
        }
    }

    /// <summary>
    /// Finds the rate for this currency on createdAt's calendar date. Any failure is logged and
    /// returns 0, so the row is reported as zero revenue instead of stopping the report.
    /// </summary>
    public decimal ConvertCurrencyAmountToUsd(
        string currency, 
        decimal currencyAmount,
        DateTime createdAt,
        List<CurrencyRate> currencyRates)
    {
        try
        {
            var dateOfRate = DateOnly.FromDateTime(createdAt);
            // The currency must match exactly. With duplicate rates for the same day, the first in
            // the list is used.
            var currencyRate = currencyRates.FirstOrDefault(x => x.Currency == currency && x.RateDate == dateOfRate);
            if (currencyRate is null)
            {
                throw new Exception($"Failed to get currency rate\nCurrency - {currency},Date - {createdAt}");
            }

            // The rate is read as currency units per one USD, so the amount is divided by it: 9
            // units at a rate of 0.9 give 10 USD. A zero rate throws DivideByZeroException, which
            // is caught below and returns 0.
            var rate = Decimal.One / currencyRate.Rate;

            return currencyAmount * rate;
        }
        catch (Exception ex)
        {
            Logger.LogError($"[ConvertCurrencyAmountToUsd] {ex}");
            return Decimal.Zero;
        }
    }
}
