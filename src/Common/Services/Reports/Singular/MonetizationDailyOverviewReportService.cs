/*
 * Builds a daily monetization overview for every day from a fixed start date up to yesterday (UTC)
 * and writes it into a Google Sheets tab. CreateReport runs only in the 06:01 UTC minute. It
 * refreshes analytics tables, loads currency rates once, then calls CreateReportByDate for each
 * date; that method combines installs, network spend and IAP and ad revenue into one row. The
 * sorted rows are mapped to single-cell ranges by ReportMapToRangeData, and the sheet columns are
 * cleared before one batch write. ReportMapFromRangeData and GetParsedCurrentSpreadsheetValues
 * read the same column layout back.
 */
using Google.Apis.Sheets.v4.Data;
using Common.Dto.Singular;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using WelsaLor.Data;
using static Common.Services.ReportWorkers.CommonReportService;
using Common.Services.ReportWorkers;
using Common.Data;
using Common.Data.Entities.GameContext;
using Common.SingularContext;
using Microsoft.Extensions.Configuration;

namespace Common.Services.Reports.Singular;

public class MonetizationDailyOverviewReportService
{
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly IConfiguration Configuration;
    private readonly ILogger<MonetizationDailyOverviewReportService> Logger;
    /// <summary>
    /// Performs every clear, batch write and read against the configured spreadsheet.
    /// </summary>
    private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
    /// <summary>
    /// Supplies the date list, the new-account lookups and the currency-converted transaction
    /// lookups that the per-day report is built from.
    /// </summary>
    private readonly CommonReportService CommonReportWorkersService;
    private readonly AnalyticsUtilService AnalyticsUtilService;


    /// <summary>
    /// Both sheet settings are read once in the constructor, and every range string in the class is
    /// prefixed with the sheet name.
    /// </summary>
    private readonly string reportSheetName;
    private readonly string reportSpreadsheetId;

    /// <summary>
    /// Earliest date reported, and also the lower bound for the currency rates loaded in
    /// CreateReport.
    /// </summary>
    private readonly DateTime startDateSpreadsheetReports = new(2023, 10, 31, 00, 00, 00, DateTimeKind.Utc);
    
    /// <summary>
    /// First sheet row that holds data; clears, writes and reads all start here, so rows above it
    /// are never touched.
    /// </summary>
    private const int reportRowIdStart = 3;

    public MonetizationDailyOverviewReportService(IServiceScopeFactory scopeFactory,
        ILoggerFactory loggerFactory,
        IConfiguration config,
        AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper, CommonReportService commonReportWorkersService, AnalyticsUtilService analyticsUtilService)
    {
        Configuration = config;
        ScopeFactory = scopeFactory;
        ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
        CommonReportWorkersService = commonReportWorkersService;
        AnalyticsUtilService = analyticsUtilService;
        Logger = loggerFactory.CreateLogger<MonetizationDailyOverviewReportService>();

        reportSpreadsheetId = Configuration.GetValue<string>("Reports:Monetization:SpreadsheetId");
        reportSheetName = Configuration.GetValue<string>("Reports:Monetization:DailyOverviewSheetName");
    }

    /// <summary>
    /// Clears only the columns this report writes (A–E, H–I, M–N) from the first data row down, so
    /// columns F, G, J, K and L keep their contents. Stops at the first failed clear and returns
    /// false, and CreateReport then skips the write.
    /// </summary>
    private async Task<bool> ClearSpreadsheetReportValues(CancellationToken cancellationToken = default)
    {
        List<string> writingCells = new List<string>
        {
            $"{reportSheetName}!A{reportRowIdStart}:E", 
            $"{reportSheetName}!H{reportRowIdStart}:I",
            $"{reportSheetName}!M{reportRowIdStart}:N"
        };

        foreach (string writingCell in writingCells)
        {
            if (!await ReportServiceGoogleSheetHelper.ClearSpreadsheet(writingCell, reportSpreadsheetId,
                    cancellationToken))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Report i goes to sheet row i + reportRowIdStart, so three reports land in rows 3, 4 and 5.
    /// All nine cells of every row are gathered and sent in one batch call.
    /// </summary>
    private async Task AppendReportValues(List<UaMonetizationDailyOverviewReport> reportRows, CancellationToken cancellationToken = default)
    {
        try
        {
            List<ValueRange> readyValuesRange = new List<ValueRange>();

            for (int i = 0; i < reportRows.Count; i++)
            {
                int currentRowId = i + reportRowIdStart;

                List<ValueRange> reportValues = ReportMapToRangeData(reportRows[i], currentRowId);

                readyValuesRange.AddRange(reportValues);
            }

            await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(readyValuesRange, reportSpreadsheetId, cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[AppendReportValues] Failed to append values {e}");
        }
    }

    public async Task CreateReport(CancellationToken cancellationToken = default)
    {
        try
        {
            // Outside 06:01 UTC the method returns at once, without the 60-second delay below.
            if (!IsReadyForNewReport())
            {
                return;
            }

            await AnalyticsUtilService.AnalyzeSingularTable();
            await AnalyticsUtilService.AnalyzeGameEventsTable();
            
            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var gameContext = serviceScope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
          
            DateOnly startDateOnly = DateOnly.FromDateTime(startDateSpreadsheetReports);
            
            // The end date is yesterday in UTC, so the current, incomplete day is never reported.
            List<DateOnly> datesOnlyToReport = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, 
                DateTime.UtcNow.Date.AddDays(-1));

            // Rates are loaded once and shared by every per-day call instead of being queried per
            // date.
            List<CurrencyRate> currencyRates = await gameContext.CurrencyRates
                .AsNoTracking()
                .Where(x => x.RateDate >= startDateOnly)
                .ToListAsync(cancellationToken);

            List<UaMonetizationDailyOverviewReport> spreadsheetCheckList = new List<UaMonetizationDailyOverviewReport>();
            
            foreach (DateOnly dateOnly in datesOnlyToReport)
            {
                // A null result, meaning no new accounts or a failure, drops that date. Later rows
                // then move up, so a sheet row does not map to a fixed date.
                UaMonetizationDailyOverviewReport? report = await CreateReportByDate(dateOnly, currencyRates, cancellationToken);

                if (report is not null)
                {
                    spreadsheetCheckList.Add(report);
                }
            }

            // With no reports at all, the sheet is left untouched rather than cleared.
            if (spreadsheetCheckList.Count > 0)
            {
                // Sorting keeps the rows in chronological order, because row numbers come from
                // list position.
                spreadsheetCheckList = spreadsheetCheckList
                    .OrderBy(x => x.Date)
                    .ToList();

                if (await ClearSpreadsheetReportValues(cancellationToken))
                {
                    await AppendReportValues(spreadsheetCheckList, cancellationToken);
                }
            }

            // Holds the call for a minute after a run, so a caller that awaits it before calling
            // again is past the 06:01 window and does not build the report twice that day.
            await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReport] {e}");
        }
    }
    
    /// <summary>
    /// Builds one day's row, or returns null when no accounts were created that day or any step
    /// throws. Each call opens its own scope and analytics context.
    /// </summary>
    private async Task<UaMonetizationDailyOverviewReport?> CreateReportByDate(DateOnly date, 
        List<CurrencyRate> currencyRates, CancellationToken cancellationToken = default)
    {
        try
        {
            Logger.LogInformation($"[CreateReportByDate] [{date}] Report will be updated");
            
            await using var serviceScope = ScopeFactory.CreateAsyncScope();

            var singularContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();

            // With TimeOnly.MaxValue the range runs from 00:00 to 23:59:59.9999999 UTC, covering
            // the whole day for the account lookup.
            DateTime minDate = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc); 
            DateTime maxDate = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc); 
            
            // Network rows match the exact date, while accounts are matched by the DateTime range
            // above.
            List<NetworkDataReport> networkDataReports = await singularContext.NetworkDataReports
                .AsNoTracking()
                .Where(x => x.Date == date)
                .ToListAsync(cancellationToken);

            UaMonetizationDailyOverviewReport monetizationDailyOverviewReport = new UaMonetizationDailyOverviewReport();
            monetizationDailyOverviewReport.Date = date;
            
            List<PlayerAccountReportCommonDto> newAccounts = await CommonReportWorkersService
                .GetPlayerAccountsToReportByDate(minDate, maxDate, cancellationToken);

            // A day with no new accounts produces no row, even if it has network spend.
            if (newAccounts.Count == 0)
            {
                return null;
            }
            
            List<AdRevenueTransactionReportCommonDto> adRevenueTransactions = await CommonReportWorkersService
                .GetAdRevenueTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);

            List<IapTransactionReportCommonDto> iapTransactions = await CommonReportWorkersService
                .GetPlayerAccountIapTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);

            monetizationDailyOverviewReport.PaidInstalls = newAccounts.Count(x => x.IsOrganic == false);

            monetizationDailyOverviewReport.OrganicInstalls = newAccounts.Count(x => x.IsOrganic == true);

            // Spend sums Adn_cost and counts missing values as zero. Every ROAS figure below
            // divides by this value.
            monetizationDailyOverviewReport.Spend = networkDataReports
                .Select(x => x.Adn_cost ?? decimal.Zero)
                .Sum();

            monetizationDailyOverviewReport.SpendEUR = networkDataReports
                .Select(x => x.Adn_original_cost ?? decimal.Zero)
                .Sum();

            // Paid and organic revenue are split by the IsOrganic flag carried on each
            // transaction.
            var iapForRevenue = iapTransactions
                .Where(x => x.IsOrganic == false)
                .Sum(x => x.AmountUsd);
            
            var adForRevenue = adRevenueTransactions
                .Where(x => x.IsOrganic == false)
                .Sum(x => x.AmountUsd);
            
            var iapOrganicForRevenue = iapTransactions
                .Where(x => x.IsOrganic == true)
                .Sum(x => x.AmountUsd);
            
            var adOrganicForRevenue = adRevenueTransactions
                .Where(x => x.IsOrganic == true)
                .Sum(x => x.AmountUsd);

            // Only IAP revenue is scaled by revenueMultiplier; ad revenue is added unscaled. For
            // example, IAP 100 and ads 20 give 100 × revenueMultiplier + 20.
            monetizationDailyOverviewReport.UANetRevenue = iapForRevenue * revenueMultiplier + adForRevenue;
            monetizationDailyOverviewReport.OrganicNetRevenue = iapOrganicForRevenue * revenueMultiplier + adOrganicForRevenue;

            // The ROAS numerators use only transactions flagged IsD30Made, a subset of the revenue
            // summed above.
            var iapForRoas = iapTransactions
                .Where(x => x.IsOrganic == false && x.IsD30Made)
                .Sum(x => x.AmountUsd);
            
            var adForRoas = adRevenueTransactions
                .Where(x => x.IsOrganic == false && x.IsD30Made)
                .Sum(x => x.AmountUsd);
            
            var iapOrganicForEroas = iapTransactions
                .Where(x => x.IsOrganic == true && x.IsD30Made)
                .Sum(x => x.AmountUsd);
            
            var adOrganicForEroas = adRevenueTransactions
                .Where(x => x.IsOrganic == true && x.IsD30Made)
                .Sum(x => x.AmountUsd);

            var roasMade = iapForRoas * revenueMultiplier + adForRoas;
            var eRoasMade = iapOrganicForEroas * revenueMultiplier + adOrganicForEroas;
            
            // Zero spend yields zero instead of dividing by zero. For example, paid D30 IAP 100,
            // ads 20 and spend 60 give (100 × revenueMultiplier + 20) / 60.
            monetizationDailyOverviewReport.D30ROAS = monetizationDailyOverviewReport.Spend == decimal.Zero ? 
                decimal.Zero : roasMade / monetizationDailyOverviewReport.Spend;
            
            // eROAS adds organic D30 revenue to the paid numerator but still divides by paid
            // spend, so it is never below D30ROAS when organic revenue is non-negative.
            monetizationDailyOverviewReport.D30eROAS = monetizationDailyOverviewReport.Spend == decimal.Zero ? 
                decimal.Zero : (roasMade + eRoasMade) / monetizationDailyOverviewReport.Spend;
        
            return monetizationDailyOverviewReport;
        }
        catch (Exception e)
        {
            // Only the message is logged here, not the stack trace that CreateReport logs.
            Logger.LogError("[CreateReportByDate] Failed to create report " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Emits one single-cell range per value (A–E, H–I, M–N), which skips columns F, G, J, K and L.
    /// The cells must stay in step with the columns that ClearSpreadsheetReportValues clears and
    /// with the indexes in ReportMapFromRangeData.
    /// </summary>
    List<ValueRange> ReportMapToRangeData(UaMonetizationDailyOverviewReport item, int rowId)
    {
        return new List<ValueRange>()
        {
            new ValueRange()
            {
                Range = $"{reportSheetName}!A{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.Date }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!B{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.PaidInstalls }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!C{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.OrganicInstalls }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!D{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.Spend }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!E{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.SpendEUR }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!H{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.UANetRevenue }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!I{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.OrganicNetRevenue }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!M{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.D30ROAS }
                }
            },
            new ValueRange()
            {
                Range = $"{reportSheetName}!N{rowId}",
                Values = new List<IList<object>>()
                {
                    new List<object>() { item.D30eROAS }
                }
            },
        };
    }

    /// <summary>
    /// Packs the nine values into one contiguous row with no Range set. Whoever writes it must
    /// supply the range, and the values would land in adjacent columns, unlike the gapped layout
    /// above.
    /// </summary>
    ValueRange ReportMapToRangeData(UaMonetizationDailyOverviewReport item)
    {
        return new ValueRange()
        {
            Values = new List<IList<object>>()
            {
                new List<object>()
                {
                    item.Date, 
                    item.PaidInstalls,
                    item.OrganicInstalls,
                    item.Spend, 
                    item.SpendEUR,
                    item.UANetRevenue, 
                    item.OrganicNetRevenue, 
                    item.D30ROAS, 
                    item.D30eROAS
                }
            }
        };
    }

    /// <summary>
    /// Expects rows read from column A onward, so index 0 is A, 7 is H, 8 is I, 12 is M and 13 is
    /// N, matching the write layout.
    /// </summary>
    List<UaMonetizationDailyOverviewReport> ReportMapFromRangeData(IList<IList<object>> values)
    {
        List<UaMonetizationDailyOverviewReport>
            report = new List<UaMonetizationDailyOverviewReport>();

        foreach (var value in values)
        {
            // DateOnly.Parse throws on an empty or unparseable first cell, which aborts the whole
            // mapping. The numeric cells go through the sheet helper instead.
            var item = new UaMonetizationDailyOverviewReport()
            {
                Date = DateOnly.Parse(value[0].ToString()!),
                PaidInstalls = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 1),
                OrganicInstalls = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 2),
                Spend = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 3),
                SpendEUR = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 4),
                UANetRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 7),
                OrganicNetRevenue = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 8),
                D30ROAS = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 12),
                D30eROAS = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(value, 13)
            };
            report.Add(item);
        }

        return report;
    }

    //At 06:01 UTC
    private bool IsReadyForNewReport()
    {
        // The two checks read the clock separately, so both must pass for the same 06:01 minute.
        // Any other hour or minute returns false.
        if (DateTime.UtcNow.Hour != 6)
        {
            return false;
        }
        
        if (DateTime.UtcNow.Minute != 1)
        {
            return false;
        }

        return true;
    }

    private async Task<List<UaMonetizationDailyOverviewReport>> GetParsedCurrentSpreadsheetValues(CancellationToken cancellationToken = default)
    {
        var result = new List<UaMonetizationDailyOverviewReport>();
        // Reads columns A through N from the first data row, which covers every column that
        // ReportMapFromRangeData indexes.
        string writingCell = $"{reportSheetName}!A{reportRowIdStart}:N";
        
        var values = await ReportServiceGoogleSheetHelper.GetCurrentSpreadsheetValues(writingCell, reportSpreadsheetId, cancellationToken);

        // A null read gives an empty list instead of an error.
        if (values is not null)
        {
            result = ReportMapFromRangeData(values);
        }

        return result;
    }
}
