/*
 * Builds a daily per-campaign user-acquisition and monetization report and rewrites it into a
 * Google Sheets tab. CreateReport is the entry point. During a one-minute UTC window it walks each
 * date from a fixed start date up to yesterday. For each date, CreateReportsByDate gathers that
 * day's new player accounts, network spend rows, IAP transactions and ad revenue, then folds them
 * into one row per paid source and campaign pair, with separate Android and iOS figures. The
 * collected rows are sorted, the sheet's data columns from row 4 down are cleared, and
 * ReportMapToRangeData turns every row into single-cell writes sent in one batch update;
 * ReportMapFromRangeData reads rows back using the same column layout.
 */
using System;

namespace Common.Services.Reports.Singular;

using Google.Apis.Sheets.v4.Data;
using ReportWorkers;
using WelsaLor.Data;

using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Common.Data;
using Common.Data.Entities.GameContext;
using System.Linq;
using Dto.Singular;

using SingularContext;

/// <summary>
/// Keeps no mutable state between runs. The spreadsheet id, tab name and start date are fixed at
/// construction, and database contexts come from fresh DI scopes inside each call rather than being
/// held in fields.
/// </summary>
public class MonetizationCampaignReportService
{

    /// <summary>
    /// Opens one async scope per run in CreateReport and another per date in CreateReportsByDate,
    /// so each EF context lives only for that unit of work and is disposed along with its scope.
    /// </summary>
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly ILogger<MonetizationCampaignReportService> Logger;
    private readonly IConfiguration Configuration;

    private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
    /// <summary>
    /// Supplies the accounts, IAP and ad revenue lists, the paid-source test, platform parsing, the
    /// date list and the static revenueMultiplier used throughout the row calculations.
    /// </summary>
    private readonly CommonReportService CommonReportWorkersService;

    private readonly AnalyticsUtilService AnalyticsUtilService;

    private readonly string reportSpreadsheetId;
    private readonly string reportSheetName;
    /// <summary>
    /// First data row in A1 notation; rows above it are never cleared or written. Report row index
    /// i goes to sheet row i + 4, so the first report row lands on row 4 and the tenth on row 13.
    /// </summary>
    private const int reportRowIdStart = 4; // 4 строка - начало ввода данных в таблицу

    /// <summary>
    /// Earliest date reported and the lower bound for the currency rates loaded. It is kept in UTC
    /// so DateOnly.FromDateTime takes its calendar date without any shift.
    /// </summary>
    private readonly DateTime startDateSpreadsheetReports = new(2023, 10, 31, 0, 0, 0, DateTimeKind.Utc);

    public MonetizationCampaignReportService(
        IServiceScopeFactory scopeFactory,
        ILoggerFactory loggerFactory,
        IConfiguration config,
        AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper,
        CommonReportService commonReportWorkersService,
        AnalyticsUtilService analyticsUtilService

    )
    {
        Configuration = config;
        ScopeFactory = scopeFactory;

        ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
        CommonReportWorkersService = commonReportWorkersService;
        AnalyticsUtilService = analyticsUtilService;

        Logger = loggerFactory.CreateLogger<MonetizationCampaignReportService>();
        // GetValue returns null when a key is missing. Every range string in this class is built
        // from reportSheetName, and every sheet call uses reportSpreadsheetId.
        reportSpreadsheetId = config.GetValue<string>("Reports:Monetization:SpreadsheetId");


        reportSheetName = config.GetValue<string>("Reports:Monetization:CampaignReportSheetName");
    }


    /// <summary>
    /// True only during the single minute whose UTC clock reads hour 6, minute 1. CreateReport
    /// returns immediately in any other minute, so a caller that checks less often than once a
    /// minute can skip that day's run entirely.
    /// </summary>
    private bool IsReadyForNewReport()
    {
        if (DateTime.UtcNow.Hour != 6) return false;
        if (DateTime.UtcNow.Minute != 01) return false;

        return true;
    }



    /// <summary>
    /// Clears the six column blocks the writer fills, from row 4 to the bottom of each column,
    /// sending one request per range. It returns false at the first range the helper reports as
    /// failed, leaving later ranges uncleared. Columns between the blocks (H, J–N, R, W, Y–AC) are
    /// never cleared or written by this class.
    /// </summary>
    private async Task<bool> ClearSpreadsheetReportValues(CancellationToken cancellationToken = default)
    {
        // The first three ranges are the Android columns and the last three are the iOS columns.
        // They must stay in step with the cells written by ReportMapToRangeData, or stale values
        // from an earlier run would remain below row 4.
        List<string> ranges = new List<string>()
        {
            $"{reportSheetName}!A{reportRowIdStart}:G", // андроид
            $"{reportSheetName}!I{reportRowIdStart}:I",
            $"{reportSheetName}!O{reportRowIdStart}:Q",

          $"{reportSheetName}!S{reportRowIdStart}:V", // эппл
          $"{reportSheetName}!X{reportRowIdStart}:X",
          $"{reportSheetName}!AD{reportRowIdStart}:AF",
        };

        foreach (var range in ranges)
            if (!await ReportServiceGoogleSheetHelper.ClearSpreadsheet(range, reportSpreadsheetId, cancellationToken))
                return false;

        return true;
    }


    /// <summary>
    /// Converts every report row into its cell writes and sends them all in one batch update. Any
    /// exception, from mapping or from the batch call, is logged and swallowed. The caller is not
    /// told the write failed, so the sheet can be left cleared with no new data.
    /// </summary>
    private async Task AppendReportValues(List<UaMonetizationCampaignReport> reportRows, CancellationToken cancellationToken = default)
    {
        try
        {
            var ranges = new List<ValueRange>();

            for (var i = 0; i < reportRows.Count; i++)
            {
                // Row position comes from list order, so the caller must sort before calling. For
                // example, i = 0 writes row 4 and i = 5 writes row 9.
                var reportRowId = i + reportRowIdStart;
                var range = ReportMapToRangeData(reportRows[i], reportRowId);
                ranges.AddRange(range);
            }

            // For n rows this sends 19 × n single-cell ValueRange entries in one request; 100
            // report rows produce 1900 entries.
            await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(ranges, reportSpreadsheetId, cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.LogError($"[AppendReportValues] Failed to append values {ex}");
        }
    }

    private List<ValueRange> ReportMapToRangeData(UaMonetizationCampaignReport item, int rowId)
    {
        return new List<ValueRange>()
        {
            new ()
            {
                Range = $"{reportSheetName}!A{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.Date }}
            },

            new ()
            {
                Range = $"{reportSheetName}!B{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.Source }}
            },

            new ()
            {
                Range = $"{reportSheetName}!C{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.Campaign }}
            },


            new ()
            {
                Range = $"{reportSheetName}!D{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidSpend }}
            },


            new ()
            {
                Range = $"{reportSheetName}!E{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidPaidInstalls }}
            },


            new ()
            {
                Range = $"{reportSheetName}!F{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidUAGrossIAPRevenue }}
            },


            new ()
            {
                Range = $"{reportSheetName}!G{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidUAAdRevenue }}
            },


            new ()
            {
                Range = $"{reportSheetName}!I{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidOrganicNetRevenue }}
            },


            new ()
            {
                Range = $"{reportSheetName}!O{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidD30IapNetRev }}
            },


            new ()
            {
                Range = $"{reportSheetName}!P{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidD30AdRev}}
            },


            new ()
            {
                Range = $"{reportSheetName}!Q{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.AndroidD30OrganicNetRev }}
            },

             new ()
            {
                Range = $"{reportSheetName}!S{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosSpend }}
            },

            new ()
            {
                Range = $"{reportSheetName}!T{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosPaidInstalls }}
            },

            new ()
            {
                Range = $"{reportSheetName}!U{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosUAGrossIAPRevenue }}
            },

            new ()
            {
                Range = $"{reportSheetName}!V{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosUAAdRevenue }}
            },

            new ()
            {
                Range = $"{reportSheetName}!X{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosOrganicNetRevenue }}
            },

            new ()
            {
                Range = $"{reportSheetName}!AD{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosD30IapNetRev }}
            },

            new ()
            {
                Range = $"{reportSheetName}!AE{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosD30AdRev}}
            },

            new ()
            {
                Range = $"{reportSheetName}!AF{rowId}",
                Values = new List<IList<object>>
                    { new List<object>{item.IosD30OrganicNetRev }}
            },

        };
    }

    /// <summary>
    /// Parses rows read from the sheet back into report objects. Each inner list is indexed by
    /// zero-based column position counted from A, so 3 is D, 8 is I, 14 is O, 18 is S, 23 is X and
    /// 29 is AD, matching the cells written by ReportMapToRangeData. DateOnly.Parse throws on an
    /// unparsable value in column A, and indexes 0–2 throw when a row has fewer than three cells.
    /// Numeric cells go through GetDecimalFromSpreadSheet.
    /// </summary>
    private List<UaMonetizationCampaignReport> ReportMapFromRangeData(IList<IList<object>> values)
    {
        var result = new List<UaMonetizationCampaignReport>();

        foreach (var value in values)
        {
            var item = new UaMonetizationCampaignReport()
            {
                Date = DateOnly.Parse(value[0].ToString()),
                Source = value[1].ToString(),
                Campaign = value[2].ToString(),
                AndroidSpend = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 3),
                AndroidPaidInstalls = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 4),
                AndroidUAGrossIAPRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 5),
                AndroidUAAdRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 6),
                AndroidOrganicNetRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 8),
                AndroidD30IapNetRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 14),
                AndroidD30AdRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 15),
                AndroidD30OrganicNetRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 16),

                IosSpend = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 18),
                IosPaidInstalls = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 19),
                IosUAGrossIAPRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 20),
                IosUAAdRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 21),
                IosOrganicNetRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 23),
                IosD30IapNetRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 29),
                IosD30AdRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 30),
                IosD30OrganicNetRev = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 31),
            };

            result.Add(item);
        }

        return result;

    }

    /// <summary>
    /// Builds the report rows for one calendar date. It returns null when the date has no new
    /// accounts or when any step throws; in that case the error is logged. It returns an empty list
    /// when accounts exist but no key survives the filters. CreateReport treats both outcomes as
    /// nothing to add.
    /// </summary>
    private async Task<List<UaMonetizationCampaignReport>?> CreateReportsByDate(
     DateOnly date,
     List<CurrencyRate> currencyRates,
     CancellationToken cancellationToken = default)
    {
        try
        {
            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var analyticsContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();

            // The day runs from 00:00:00 to 23:59:59.9999999 UTC, and both bounds are passed to
            // the account lookup for that date.
            DateTime dateMin = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            DateTime dateMax = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);

            // An empty account list ends the date early, before the network reports are queried.
            // As a result, a date with spend but no new accounts produces no rows.
            var newAccounts = await CommonReportWorkersService.GetPlayerAccountsToReportByDate(dateMin, dateMax, cancellationToken);
            if (newAccounts.Count == 0)
                return null;

            // Network report rows are matched on DateOnly equality and read without change
            // tracking. The in-memory trims below therefore change only these copies, not stored
            // data.
            var networkDataReports = await analyticsContext.NetworkDataReports.AsNoTracking()
                .Where(x => date == x.Date)
                .ToListAsync(cancellationToken);

            // Both lookups receive the currency rates loaded once per run in CreateReport, and
            // they produce the AmountUsd values summed below.
            var iapTransactions = await CommonReportWorkersService.GetPlayerAccountIapTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);
            var adRevenues = await CommonReportWorkersService.GetAdRevenueTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);


            // выполнен trim для campaign в таблице пользователей(AdValue/OnTransactionCompleted/PlayerProfileUpdate/AppLovinForceTrackInstall)
            newAccounts.ForEach((x) => x.Campaign = x.Campaign?.Trim());

            // выполнен trim для campaign в таблице с отчетами сингуляра
            networkDataReports.ForEach((x) => x.Adn_campaign_name = x.Adn_campaign_name?.Trim());

            // выполнен trim для campaign в таблице с iap
            iapTransactions.ForEach((x) => x.Campaign = x.Campaign?.Trim());

            // выполнен trim для campaign в таблице с рекламной выручкой
            adRevenues.ForEach((x) => x.Campaign = x.Campaign?.Trim());

            // собираем каждый источник и кампанию по отдельности у аккаунта, reports, transactions
            var newAccountsKeys = newAccounts.Select(x => new { x.Source, x.Campaign }).ToList();
            // The campaign property is renamed so this anonymous type has the same shape as the
            // other two key lists; Concat needs identical property names and types. Because the
            // names were trimmed first, " Promo" and "Promo" end up as one key.
            var reportKeys = networkDataReports.Select(x => new { x.Source, Campaign = x.Adn_campaign_name }).ToList();
            var adRevenueKeys = adRevenues.Select(x => new { x.Source, x.Campaign }).ToList();

            // Keys come from accounts, network reports and ad revenue. IAP transactions add
            // amounts but no keys, so IAP revenue under a pair absent from all three is not
            // reported. Null or empty sources and campaigns, and sources rejected by IsPaidSource,
            // are dropped. Distinct relies on the anonymous type's value equality, giving each
            // pair exactly one row. String comparison is case-sensitive, so "Ads" and "ads" stay
            // separate.
            var campaignKeys = newAccountsKeys.Concat(reportKeys).Concat(adRevenueKeys)
                .Where(x => !string.IsNullOrEmpty(x.Campaign) && !string.IsNullOrEmpty(x.Source))
                .Where(x => CommonReportWorkersService.IsPaidSource(x.Source))
                .Distinct().ToList();

            var report = new List<UaMonetizationCampaignReport>();

            // Each key yields one row holding both platforms' figures. A pair seen on only one
            // platform gets zero counts and zero sums for the other, because Count and Sum over an
            // empty sequence return 0.
            foreach (var keyToReport in campaignKeys)
            {
                // One log entry is written per key per date, including dates that are rebuilt on
                // every run.
                Logger.LogInformation($"[CreateReport] [{date}] [{keyToReport.Campaign}] [{keyToReport.Source}] Report will be updated");

                var newReport = new UaMonetizationCampaignReport();
                newReport.Date = date;
                newReport.Campaign = keyToReport.Campaign;
                newReport.Source = keyToReport.Source;

                // информация для ios и android платформ данных за выбранный период

                // spend берем из отчетов сингуляра в расчете за сутки
                var networkReportsIOs = networkDataReports.Where(x => CommonReportWorkersService.ConvertStringPlatformToEnum(x.Platform) == EnumPlatform.IOs).ToList();
                // These platform splits do not depend on the key, so every iteration recomputes
                // the same lists.
                var iapTransactionsIOs = iapTransactions.Where(x => x.PlatformType == EnumPlatform.IOs).ToList();
                var adRevenueTransactionsIOs = adRevenues.Where(x => x.PlatformType == EnumPlatform.IOs).ToList();

                // Spend - отчетов сингуляра в расчете за сутки
                newReport.IosSpend = networkReportsIOs.Where(x => x.Source == keyToReport.Source
                                                                  && x.Adn_campaign_name == keyToReport.Campaign)
                    .Select(x => x.Adn_cost).Sum(x =>
                    {
                        // A null cost counts as 0, so a pair whose report rows all lack a cost
                        // shows spend 0 instead of failing.
                        if (x == null)
                            return 0;

                        return x.Value;
                    });

                // PaidInstalls - кол-во пользовталей, пришедшей за сутки со знчением в таблице платформы, источником и кампанией
                newReport.IosPaidInstalls = newAccounts.Where(x => x.Source == keyToReport.Source
                                                                  && x.Campaign == keyToReport.Campaign
                                                                   && x.PlatformType == EnumPlatform.IOs).Count();

                // IosUAGrossIAPRevenue - доход, который получен в результате продажи magic_marbles(Iap покупок) пользовательского аккаунта в рамках источника и кампании
                newReport.IosUAGrossIAPRevenue = iapTransactionsIOs.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign)
                    .Select(x => x.AmountUsd).Sum();

                // IosUAAdRevenue - доход, который получен в результате показа рекламы платящего пользовательского аккаунта в рамках источника и кампании
                newReport.IosUAAdRevenue = adRevenueTransactionsIOs.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign)
                    .Select(x => x.AmountUsd).Sum();

                // IosOrganicNetRevenue - доход, который получен в результате показа рекламы и продажи magic_marbles(Iap покупок) неплатящего пользовательского аккаунта
                var organicIapIOs = iapTransactionsIOs.Where(x => x.IsOrganic)
                    .Select(x => x.AmountUsd).Sum();

                // Organic sums are filtered by platform only, not by source or campaign. Every row
                // of the same date therefore carries the same iOS organic figures.
                var organicREvenueAdsIPs = adRevenueTransactionsIOs.Where(x => x.IsOrganic)
                    .Select(x => x.AmountUsd).Sum();

                // Organic IAP is scaled by revenueMultiplier before ad revenue is added, while ad
                // revenue is used as is. For example, organic IAP 10 and organic ads 2 give 10 ×
                // revenueMultiplier + 2.
                newReport.IosOrganicNetRevenue = organicIapIOs * CommonReportService.revenueMultiplier + organicREvenueAdsIPs;

                // IosD30IapNetRev - доход, который получен в результате продажи magic_marbles(Iap покупок) пользовательского аккаунта в рамках источника и кампании за первые 30 дней жизни в игре
                newReport.IosD30IapNetRev = iapTransactionsIOs.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign
                                                                               && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum() * CommonReportService.revenueMultiplier;

                // IosD30AdRev  - доход, который получен в результате показа рекламы платящего пользовательского аккаунта в рамках источника и кампании за первые 30 дней жизни в игре
                newReport.IosD30AdRev = adRevenueTransactionsIOs.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign
                                                                               && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();

                // IosD30OrganicNetRev - доход, который получен в результате показа рекламы и продажи magic_marbles(Iap покупок) неплатящего пользовательского аккаунта за первые 30 дней жизни в игре

                var organicIapIOswithD30 = iapTransactionsIOs.Where(x => x.IsOrganic
                                                                    && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();


                // Same platform-wide organic filter as above, narrowed to transactions flagged
                // IsD30Made.
                var organicReportAdsIPswithD30 = adRevenueTransactionsIOs.Where(x => x.IsOrganic
                                                                                     && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();


                // This follows the IosD30IapNetRev pattern of applying revenueMultiplier to IAP.
                // The UA gross IAP column, by contrast, is summed without it, so gross and D30 IAP
                // use different scales.
                newReport.IosD30OrganicNetRev = organicIapIOswithD30 * CommonReportService.revenueMultiplier + organicReportAdsIPswithD30;

                // информация для android
                var networkReportsAndroid = networkDataReports.Where(x => CommonReportWorkersService.ConvertStringPlatformToEnum(x.Platform) == EnumPlatform.Android).ToList();
                // The Android block mirrors the iOS block line for line. Only the platform filter
                // and the target properties differ.
                var iapTransactionsAndroid = iapTransactions.Where(x => x.PlatformType == EnumPlatform.Android).ToList();
                var adRevenueTransactionsAndroid = adRevenues.Where(x => x.PlatformType == EnumPlatform.Android).ToList();

                // Spend - отчетов сингуляра в расчете за сутки
                newReport.AndroidSpend = networkReportsAndroid.Where(x => x.Source == keyToReport.Source
                                                                  && x.Adn_campaign_name == keyToReport.Campaign)
                    .Select(x => x.Adn_cost).Sum(x =>
                    {
                        // A null Android cost counts as 0, just as it does for iOS.
                        if (x == null)
                            return 0;

                        return x.Value;
                    });

                // PaidInstalls - кол-во пользовталей, пришедшей за сутки со знчением в таблице платформы, источником и кампанией
                newReport.AndroidPaidInstalls = newAccounts.Where(x => x.Source == keyToReport.Source
                                                                  && x.Campaign == keyToReport.Campaign
                                                                   && x.PlatformType == EnumPlatform.Android).Count();

                // AndroidUAGrossIAPRevenue - доход, который получен в результате продажи magic_marbles(Iap покупок) пользовательского аккаунта в рамках источника и кампании
                newReport.AndroidUAGrossIAPRevenue = iapTransactionsAndroid.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign)
                    .Select(x => x.AmountUsd).Sum();

                // AndroidUAAdRevenue - доход, который получен в результате показа рекламы платящего пользовательского аккаунта в рамках источника и кампании
                newReport.AndroidUAAdRevenue = adRevenueTransactionsAndroid.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign)
                    .Select(x => x.AmountUsd).Sum();

                // AndroidOrganicNetRevenue - доход, который получен в результате показа рекламы и продажи magic_marbles(Iap покупок) неплатящего пользовательского аккаунта
                var organicIapAndroid = iapTransactionsAndroid.Where(x => x.IsOrganic)
                    .Select(x => x.AmountUsd).Sum();

                // Android organic figures are likewise shared by every row of the date, since they
                // ignore source and campaign.
                var organicREvenueAdsAndroid = adRevenueTransactionsAndroid.Where(x => x.IsOrganic)
                    .Select(x => x.AmountUsd).Sum();

                // Uses the same scaling as iOS: organic IAP × revenueMultiplier plus unscaled
                // organic ad revenue.
                newReport.AndroidOrganicNetRevenue = organicIapAndroid * CommonReportService.revenueMultiplier + organicREvenueAdsAndroid;

                // AndroidD30IapNetRev - доход, который получен в результате продажи magic_marbles(Iap покупок) пользовательского аккаунта в рамках источника и кампании за первые 30 дней жизни в игре
                newReport.AndroidD30IapNetRev = iapTransactionsAndroid.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign
                                                                               && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum() * CommonReportService.revenueMultiplier;

                // AndroidD30AdRev  - доход, который получен в результате показа рекламы платящего пользовательского аккаунта в рамках источника и кампании за первые 30 дней жизни в игре
                newReport.AndroidD30AdRev = adRevenueTransactionsAndroid.Where(x => !x.IsOrganic
                                                                               && x.Source == keyToReport.Source
                                                                               && x.Campaign == keyToReport.Campaign
                                                                               && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();

                // AndroidD30OrganicNetRev - доход, который получен в результате показа рекламы и продажи magic_marbles(Iap покупок) неплатящего пользовательского аккаунта за первые 30 дней жизни в игре

                var organicIapAndroidD30 = iapTransactionsAndroid.Where(x => x.IsOrganic
                                                                    && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();


                // Android organic ad revenue limited to IsD30Made transactions, with no source or
                // campaign filter.
                var organicReportAdsAndroidD30 = adRevenueTransactionsAndroid.Where(x => x.IsOrganic
                                                                                     && x.IsD30Made)
                    .Select(x => x.AmountUsd).Sum();


                // Combines the two D30 organic parts with the same multiplier rule as the non-D30
                // organic figure.
                newReport.AndroidD30OrganicNetRev = organicIapAndroidD30 * CommonReportService.revenueMultiplier + organicReportAdsAndroidD30;

                report.Add(newReport);
            }

            // Rows come out in campaignKeys order, which follows first appearance across the
            // concatenated key lists. CreateReport re-sorts them.
            return (report);
        }
        catch (Exception ex)
        {
            // Logs the date with the error. CreateReport then moves on to the next date, so one
            // failing date drops only its own rows.
            Logger.LogError($"[CreateReportsByFilters] {ex}\nDate - {date}");
            return null;
        }
    }

    /// <summary>
    /// Runs the whole report once when called in the hour 6, minute 1 UTC window and returns
    /// immediately otherwise. Each run rebuilds every date from the fixed start up to yesterday
    /// rather than only the newest day, so run time grows as days accumulate. All exceptions,
    /// including cancellation, are logged and not rethrown.
    /// </summary>
    public async Task CreateReport(CancellationToken cancellationToken = default)
    {
        try
        {
            if (!IsReadyForNewReport()) return;

            // Both analyze calls finish before any data is read, and neither receives the
            // cancellation token.
            await AnalyticsUtilService.AnalyzeSingularTable();
            await AnalyticsUtilService.AnalyzeGameEventsTable();

            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            // This scope serves only the currency rate query; each date opens its own scope in
            // CreateReportsByDate.
            var gameContext = serviceScope.ServiceProvider.GetRequiredService<GameContextReadOnly>();

            var startDateOnly = DateOnly.FromDateTime(startDateSpreadsheetReports);
            var endDate = DateTime.UtcNow;
            // Time of day is dropped and one day subtracted, so endDate is midnight UTC at the
            // start of yesterday.
            endDate = endDate.Date.AddDays(-1);

            var datesOnlyToReport = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, endDate);
            // Rates from the start date onward are loaded once and shared by every date's revenue
            // lookups.
            var currencyRates = await gameContext.CurrencyRates.AsNoTracking()
                .Where(x => x.RateDate >= startDateOnly)
                .ToListAsync(cancellationToken);

            var spreadsheetCheckList = new List<UaMonetizationCampaignReport>();
            foreach (var date in datesOnlyToReport)
            {

                // Dates are processed one after another. A null or empty result adds nothing and
                // does not stop the loop.
                var report = await CreateReportsByDate(date, currencyRates, cancellationToken);
                if (report != null && report.Count() > 0)
                {
                    spreadsheetCheckList.AddRange(report);
                }
            }

            // все отчеты уже собраны, очищаем таблицу, и добавляем данные за период в таблицу
            if (spreadsheetCheckList.Count() > 0)
            {
                // очищаем таблицу заново и добавляем данные из отчетов, так как данные перезаписываются в мерджах, которые могут встуаить по ключу
                spreadsheetCheckList = spreadsheetCheckList.OrderBy(x => x.Date)
                    .ThenBy(x => x.Source)
                    .ThenBy(x => x.Campaign)
                    .ToList();

                // Clearing happens only after every date is built and only when at least one row
                // exists, so a run with no rows leaves the previous sheet contents in place. The
                // clear's boolean result is not checked, so writing proceeds regardless.
                await ClearSpreadsheetReportValues(cancellationToken);
                // After the sort, sheet row 4 holds the earliest date, and rows within a date are
                // ordered by source, then campaign.
                await AppendReportValues(spreadsheetCheckList, cancellationToken);
            }

            // Waits one minute after a run that passed the time check; a caller that calls again
            // right away finds the minute-1 window over. Cancellation during this wait throws and
            // is logged by the catch below as an error.
            await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
        }
        catch (Exception ex)
        {
            // Failures anywhere in the run, including setup queries, end up here; nothing is
            // retried until the next day's window.
            Logger.LogError($"[CreateReport] {ex}");
        }
    }
}
