/*
 * Builds a daily retention table for new players, split into wallet-linked accounts and the rest,
 * and writes it to a Google Sheet. CreateReport is the entry point. It acts only during the 15:00
 * UTC minute and runs CreateReportByDate for each day from a fixed start date up to yesterday,
 * dropping any day that fails. The surviving rows are sorted by date, the sheet's data area is
 * cleared, and AppendReportValues writes them from row 3 down in one batch. Each day's figures
 * come from the read-only game database, the wallet service client and CommonReportService's
 * retention helper.
 */
using Common.Data.Entities.GameContext;
using Common.Services.ReportWorkers;
using Google.Apis.Sheets.v4.Data;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using WelsaLor.Data;
using Common.Data.Entities;
using Common.Dto.ReportWorkers;
using Common.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using WelsaLor.Data.Entities;

namespace Common.Services.Reports.Basics;

public class Web3RetentionReportService
{
    public Web3RetentionReportService(
        IServiceScopeFactory scopeFactory,
        ILoggerFactory loggerFactory,
        IConfiguration config,
        AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper,
        CommonReportService commonReportWorkersService,
        AnalyticsUtilService analyticsUtilService,
        VerkoSdk.VerkoClient verkoClient)
    {
        this.Configuration = config;
        this.ScopeFactory = scopeFactory;
        // Spreadsheet id and sheet name are read once here from the Reports:Web3RetentionReport
        // configuration section. A missing key gives null, which then ends up in every range
        // string.
        this.reportSpreadsheetId = Configuration.GetValue<string>("Reports:Web3RetentionReport:SpreadsheetId");
        this.reportSheetName = Configuration.GetValue<string>("Reports:Web3RetentionReport:SheetName");
        this.CommonReportWorkersService = commonReportWorkersService;
        this.ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
        this.Logger = loggerFactory.CreateLogger<Web3RetentionReportService>();
        this.AnalyticsUtilService = analyticsUtilService;
        this.verkoClient = verkoClient;
    }

    private readonly IConfiguration Configuration;
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
    private readonly CommonReportService CommonReportWorkersService;
    private readonly AnalyticsUtilService AnalyticsUtilService;
    private readonly VerkoSdk.VerkoClient verkoClient;
    private readonly ILogger<Web3RetentionReportService> Logger;
    private readonly string reportSpreadsheetId;
    private readonly string reportSheetName;

    /// <summary>
    /// Lower bound passed to GetDatesOnlyToReport, so every run recomputes all days from this point
    /// again.
    /// </summary>
    private readonly DateTime startDateSpreadsheetReports = new DateTime(2023, 10, 1,0,0,0, DateTimeKind.Utc);
    /// <summary>
    /// First sheet row that holds data. Both the clear range and the row numbering in
    /// AppendReportValues use it, which keeps them aligned and leaves the rows above untouched.
    /// </summary>
    private const int reportRowIdStart = 3;
    private async Task<bool> ClearSpreadsheetReportValues(CancellationToken cancellationToken = default)
    {
        // For sheet name S this gives "S!A3:K", which is columns A to K from row 3 to the bottom
        // of the sheet.
        var range = $"{reportSheetName}!A{reportRowIdStart}:K";
        return await ReportServiceGoogleSheetHelper.ClearSpreadsheet(range, reportSpreadsheetId, cancellationToken);
    }

    private async Task AppendReportValues(List<Web3RetentionReportServiceDto> reportRows, CancellationToken cancellationToken = default)
    {
        try
        {
            var rowsTuple = new List<ValueRange>();
            for (int i = 0; i < reportRows.Count; i++)
            {
                // Row position comes from the list index, so the first item lands on sheet row 3
                // and the tenth on row 12.
                var rowId = reportRowIdStart + i;
                var item = reportRows[i];
                
                // The column letters fix the sheet layout. MapToRangeData lists the same fields in
                // the same A to K order, so a column change has to be made in both places.
                var map = new Dictionary<string, object>()
                {
                    {"A", item.Date},
                    {"B", item.NewWeb3Accs},
                    {"C", item.NewWeb2_5Accs},
                    {"D", item.Web3RetentionD1},
                    {"E", item.Web3RetentionD3},
                    {"F", item.Web3RetentionD7},
                    {"G", item.Web3RetentionD30},
                    {"H", item.Web2_5RetentionD1},
                    {"I", item.Web2_5RetentionD3},
                    {"J", item.Web2_5RetentionD7},
                    {"K", item.Web2_5RetentionD30},
                };

                var result = ReportServiceGoogleSheetHelper.ReportMapToRangeData(this.reportSheetName, map, rowId);
                rowsTuple.AddRange(result);
            }

            // All cells for all rows are sent together in a single batch request after the loop.
            await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(rowsTuple, reportSpreadsheetId, cancellationToken);
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so CreateReport carries on as if the write had
            // finished.
            Logger.LogError($"[AppendReportValues] Failed to append values {ex}");
        }
    }

    /// <summary>
    /// Gives one report row as a list holding a single inner list, in the same A to K column order
    /// as AppendReportValues.
    /// </summary>
    public static IList<IList<object>> MapToRangeData(Web3RetentionReportServiceDto item)
    {
        var stat = new List<object>()
        {
            item.Date,
            item.NewWeb3Accs,
            item.NewWeb2_5Accs,
            item.Web3RetentionD1,
            item.Web3RetentionD3,
            item.Web3RetentionD7,
            item.Web3RetentionD30,
            item.Web2_5RetentionD1,
            item.Web2_5RetentionD3,
            item.Web2_5RetentionD7,
            item.Web2_5RetentionD30,
        };
        return new List<IList<object>> { stat };
    }

    private async Task<Web3RetentionReportServiceDto> CreateReportByDate(DateOnly date, CancellationToken cancellationToken = default)
    {
        try
        {
            // The two times span the whole UTC day, from midnight to the last tick before the next
            // midnight, and bound the wallet-link query.
            var startTime = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            var endTime = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);
            using var scope = ScopeFactory.CreateAsyncScope();
            var context = scope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
            // Collects every distinct account that fought at least one arena battle on this date.
            var todaysAccs = await context.ArenaBattles.Include(x => x.Arena).Where(x => x.Date == date).Select(x => x.Arena.AccountId).Distinct().ToListAsync();
            var prevAccs = (await context.ArenaBattles.Include(x => x.Arena).Where(x => todaysAccs.Contains(x.Arena.AccountId) && x.Date < date).Select(x => x.Arena.AccountId).Distinct().ToListAsync()).ToList();
            // An account is new when it has no battle before this date. For example, if today's
            // accounts are {1,2,3} and only 2 fought earlier, newAccs is {1,3}.
            var newAccs = todaysAccs.Except(prevAccs).ToList();

            // The wallet-linked group is whoever first linked a wallet within this UTC day, taken
            // from the wallet service. It is intersected with newAccs, so it only holds accounts
            // whose first battle was on this day.
            var web3accs = (await verkoClient.GetUsersFirstLinkWallets(startTime, endTime)).Intersect(newAccs).ToList();
            // Holds the remaining new accounts. Except is deferred, so it is evaluated again each
            // time web2accs is used below.
            var web2accs = newAccs.Except(web3accs);

            // Maps each account to its creation time. If UtcCreated is null, .Value throws, the
            // catch returns null, and the whole day is dropped. Accounts with no PlayerAccounts
            // row are missing from the dictionary and so get no impressions, yet they still count
            // in NewWeb3Accs and NewWeb2_5Accs.
            var web2accsDic = await context.PlayerAccounts.Where(x => web2accs.Contains(x.AccountId)).Select(x => new { x.AccountId, x.UtcCreated }).ToDictionaryAsync(x => x.AccountId, x => x.UtcCreated.Value);
            var web3accsDic = await context.PlayerAccounts.Where(x => web3accs.Contains(x.AccountId)).Select(x => new { x.AccountId, x.UtcCreated }).ToDictionaryAsync(x => x.AccountId, x => x.UtcCreated.Value);

            var day = new Web3RetentionReportServiceDto();
            day.Date = date;
            day.NewWeb3Accs = web3accs.Count;
            day.NewWeb2_5Accs = web2accs.Count();

            // Loads every home-screen impression these accounts have ever had, with no date
            // filter, then groups them per account into their impression times.
            var web3Impressions = await context.HomeScreenImpressions.AsNoTracking().Where(x => web3accsDic.Keys.Contains(x.AccountId)).Select(x => new { x.UtcDate, x.AccountId }).ToListAsync(cancellationToken);
            var currnentWeb3Dic = web3Impressions.GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.Select(x => x.UtcDate));

            var web2Impressions = await context.HomeScreenImpressions.AsNoTracking().Where(x => web2accsDic.Keys.Contains(x.AccountId)).Select(x => new { x.UtcDate, x.AccountId }).ToListAsync(cancellationToken);
            var currnentWeb2Dic = web2Impressions.GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.Select(x => x.UtcDate));

            // The same pair of dictionaries feeds day offsets 1, 3, 7 and 30.
            // GetAccountsRetentionByDay decides how an account counts as retained on a given day.
            day.Web3RetentionD1 = CommonReportWorkersService.GetAccountsRetentionByDay(1, currnentWeb3Dic, web3accsDic);
            day.Web3RetentionD3 = CommonReportWorkersService.GetAccountsRetentionByDay(3, currnentWeb3Dic, web3accsDic);
            day.Web3RetentionD7 = CommonReportWorkersService.GetAccountsRetentionByDay(7, currnentWeb3Dic, web3accsDic);
            day.Web3RetentionD30 = CommonReportWorkersService.GetAccountsRetentionByDay(30, currnentWeb3Dic, web3accsDic);

            day.Web2_5RetentionD1 = CommonReportWorkersService.GetAccountsRetentionByDay(1, currnentWeb2Dic, web2accsDic);
            day.Web2_5RetentionD3 = CommonReportWorkersService.GetAccountsRetentionByDay(3, currnentWeb2Dic, web2accsDic);
            day.Web2_5RetentionD7 = CommonReportWorkersService.GetAccountsRetentionByDay(7, currnentWeb2Dic, web2accsDic);
            day.Web2_5RetentionD30 = CommonReportWorkersService.GetAccountsRetentionByDay(30, currnentWeb2Dic, web2accsDic);
            return day;
        }
        catch (Exception ex)
        {
            // On any failure the day yields null and CreateReport skips it. Later dates then move
            // up one sheet row.
            Logger.LogError($"[CreateReportByDate] Failed {ex}");
            return null;
        }
    }

    private bool IsReadyForNewReport()
    {
        // Returns true only during the minute 15:00 UTC, so the caller has to invoke CreateReport
        // at least once inside that minute. The hour and minute are read from two separate UtcNow
        // calls.
        if (DateTime.UtcNow.Hour != 15)
            return false;
        if (DateTime.UtcNow.Minute != 0)
            return false;
        return true;
    }
    public async Task CreateReport(CancellationToken cancellationToken = default)
    {
        try
        {
            if (!IsReadyForNewReport())
                return;
            
            // The end date is yesterday's UTC date, so today never appears in the report.
            var datesRange = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, DateTime.UtcNow.Date.AddDays(-1));
            var spreadsheetCheckList = new List<Web3RetentionReportServiceDto>();
            foreach (var date in datesRange)
            {
                Logger.LogInformation($"[CreateReport] [{date}] Report will be downloaded");
                var dayStat = await CreateReportByDate(date, cancellationToken);
                if (dayStat!= null)
                    spreadsheetCheckList.Add(dayStat);
            }
            if(spreadsheetCheckList.Count > 0)
            {
                // Sorting matters because AppendReportValues derives each sheet row from the list
                // position.
                spreadsheetCheckList = spreadsheetCheckList.OrderBy(x => x.Date).ToList();
                // Clearing first removes rows left by an earlier, longer run that the new data
                // would not overwrite. The bool result is not checked.
                await ClearSpreadsheetReportValues(cancellationToken);
                await AppendReportValues(spreadsheetCheckList, cancellationToken);
            }

            // Waiting a minute means that, if the run finished inside 15:00, the method returns
            // only after that minute has passed. Cancelling during the wait throws, and the catch
            // below logs it.
            await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.LogError($"[CreateReport] Failed {ex}");
        }

    }
}
