/*
 * Builds a per-day, per-source, per-campaign funnel and retention report for paid acquisition and
 * writes it into a Google Sheet. CreateReport is the entry point and does work only in the minute
 * 06:20 UTC; it then rebuilds every date from a fixed start date up to yesterday. For each date,
 * CreateReportsByDate gathers that day's new accounts, network data and ad revenue, derives the
 * distinct paid source/campaign keys, and counts installs, tutorial, practice and bot-match
 * completion and D1/D3/D7/D30 retention for each key. The collected rows are sorted, the sheet is
 * cleared from row 3 down, and the rows are written back in one batch update.
 */
using Common.Data;
using Common.Data.Entities.GameContext;
using Common.Dto.Singular;
using Common.Services.ReportWorkers;
using Common.SingularContext;
using Google.Apis.Sheets.v4.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelsaLor.Services;
using WelsaLor.Data;
using static Common.Services.ReportWorkers.CommonReportService;

namespace Common.Services.Reports.Singular
{
    public class RetentionByCampaignReportService
    {
        /// <summary>
        /// Used to open a fresh DI scope per run and per date, so the scoped database contexts live
        /// only as long as one report pass.
        /// </summary>
        private readonly IServiceScopeFactory ScopeFactory;
        private readonly ILogger<RetentionByCampaignReportService> Logger;
        private readonly IConfiguration Configuration;
        private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
        private readonly CommonReportService CommonReportWorkersService;
        private readonly AnalyticsUtilService AnalyticsUtilService;

        /// <summary>
        /// Matched as a substring of a session's EventSetupId, so any event setup id containing it
        /// counts as the practice match.
        /// </summary>
        private const string PRACTICE_MATCH_EVENTSETUPID = "tutorial_02";
        /// <summary>
        /// Read once in the constructor from configuration; GetValue returns null when the key is
        /// absent.
        /// </summary>
        private readonly string reportSpreadsheetId;
        private readonly string reportSheetName;
        /// <summary>
        /// First sheet row the report touches; rows above it are left alone by both the clear and
        /// the write, so report row i lands on sheet row i + 3.
        /// </summary>
        private const int reportRowIdStart = 3;
        /// <summary>
        /// Earliest date reported; every run recomputes all dates from here to yesterday rather
        /// than only the newest day.
        /// </summary>
        private readonly DateTime startDateSpreadsheetReports = new DateTime(2023, 10, 31, 0, 0, 0, DateTimeKind.Utc);
        public RetentionByCampaignReportService(
            IServiceScopeFactory scopeFactory,
            ILoggerFactory loggerFactory,
            IConfiguration config,
            AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper,
            CommonReportService commonReportWorkersService,
            AnalyticsUtilService analyticsUtilService) 
        {
            Configuration = config;
            ScopeFactory = scopeFactory;
            ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
            CommonReportWorkersService = commonReportWorkersService;
            AnalyticsUtilService = analyticsUtilService;
            Logger = loggerFactory.CreateLogger<RetentionByCampaignReportService>();

            reportSpreadsheetId = config.GetValue<string>("Reports:Retention:SpreadsheetId");
            reportSheetName = config.GetValue<string>("Reports:Retention:AccountsByCampaignSheet");
        }
        #region Private methods       
        /// <summary>
        /// True only during the single minute 06:20 UTC, so a caller must invoke CreateReport often
        /// enough to land inside that minute.
        /// </summary>
        private bool IsReadyForNewReport()
        {
            if (DateTime.UtcNow.Hour != 6)
                return false;

            if (DateTime.UtcNow.Minute != 20)
                return false;

            return true;
        }
        /// <summary>
        /// Clears columns A to K from row 3 to the end of the sheet, so rows from a longer previous
        /// report do not survive; CreateReport ignores the returned flag.
        /// </summary>
        private async Task<bool> ClearSpreadsheetReportValues(
            CancellationToken cancellationToken = default)
        {
            return await ReportServiceGoogleSheetHelper.ClearSpreadsheet(
                $"{reportSheetName}!A{reportRowIdStart}:K",
                reportSpreadsheetId,
                cancellationToken);
        }
        /// <summary>
        /// Builds the cell ranges for every row first and sends them together in one batch update;
        /// any exception is logged and swallowed, so the caller is not told and the clear done just
        /// before stays in effect.
        /// </summary>
        private async Task AppendReportValues(
            List<RetentionAccountsByCampaign> reportRows,
            CancellationToken cancellationToken = default)
        {
            try
            {
                List<ValueRange> valuesList = new List<ValueRange>();

                for (int i = 0; i < reportRows.Count; i++)
                {
                    // Example: i = 0 maps to sheet row 3 and i = 4 maps to sheet row 7.
                    int rowIndex = i + reportRowIdStart;
                    Dictionary<string, object?> fieldMapRow = new Dictionary<string, object?>
                    {
                        {"A", reportRows[i].Date},
                        {"B", reportRows[i].Source},
                        {"C", reportRows[i].Campaign},
                        {"D", reportRows[i].PaidInstalls},
                        {"E", reportRows[i].TutorialCompletion},
                        {"F", reportRows[i].PracticeMatchCompletion},
                        {"G", reportRows[i].BotMatchesCompletion},
                        {"H", reportRows[i].D1Retention},
                        {"I", reportRows[i].D3Retention},
                        {"J", reportRows[i].D7Retention},
                        {"K", reportRows[i].D30Retention},
                    };

                    List<ValueRange> reportData = ReportServiceGoogleSheetHelper.ReportMapToRangeData(reportSheetName, fieldMapRow, rowIndex);

                    valuesList.AddRange(reportData);
                }

                await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(
                    valuesList, 
                    reportSpreadsheetId, 
                    cancellationToken);
            }
            catch(Exception e)
            {
                Logger.LogError($"[AppendReportValues] Failed to append values {e}");
            }
        }
        /// <summary>
        /// Mirror of the column layout used by AppendReportValues: cells 0 to 10 map to Date
        /// through D30Retention. DateOnly.Parse throws on an unparsable first cell, and the numeric
        /// cells go through GetIntFromSpreadSheet.
        /// </summary>
        private List<RetentionAccountsByCampaign> ReportMapFromRangeData(
            IList<IList<object>> values)
        {
            List<RetentionAccountsByCampaign> reportRows = new List<RetentionAccountsByCampaign>();
            foreach(IList<object> row in values)
            {
                RetentionAccountsByCampaign reportRow = new RetentionAccountsByCampaign
                {
                    Date = DateOnly.Parse(row[0].ToString()),
                    Source = row[1].ToString(),
                    Campaign = row[2].ToString(),
                    PaidInstalls = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 3),
                    TutorialCompletion = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 4),
                    PracticeMatchCompletion = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 5),
                    BotMatchesCompletion = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 6),
                    D1Retention = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 7),
                    D3Retention = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 8),
                    D7Retention = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 9),
                    D30Retention = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 10),
                };

                reportRows.Add(reportRow);
            }

            return reportRows;
        }
        /// <summary>
        /// Tests bit 0 of the completed-tutorials mask. A null input makes the lifted &amp; yield
        /// null, and null == 1 is false, so such accounts count as not completed. Example: 5
        /// (binary 101) gives true, 6 (binary 110) gives false.
        /// </summary>
        private bool IsFirstTutorialPlayed(ulong? completedTutorials)
        {
            return (completedTutorials & 1) == 1;
        }
        /// <summary>
        /// Returns null when the date has no new accounts or when anything throws; otherwise it
        /// returns one row per paid source/campaign key, which may be an empty list.
        /// </summary>
        private async Task<List<RetentionAccountsByCampaign>?> CreateReportsByDate(
            DateOnly date,
            List<CurrencyRate> currencyRates,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using AsyncServiceScope serviceScope = ScopeFactory.CreateAsyncScope();
                AnalyticsNotNullContext dbAnalytics = serviceScope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();
                GameContextReadOnly dbGame = serviceScope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
                var gameDataService = serviceScope.ServiceProvider.GetRequiredService<GameDataService>();
                var constants = await gameDataService.GetConstants();
                // Threshold of total completed sessions an account needs in order to count under
                // BotMatchesCompletion; a missing constant throws and is caught below, dropping
                // the whole date.
                decimal tutorialBotMatchesCount = constants["tutorial_bot_matches"];
                // Covers the whole UTC day, from 00:00:00 to TimeOnly.MaxValue (23:59:59.9999999).
                DateTime utcDateStart = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
                DateTime utcDateEnd = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);
                List<PlayerAccountReportCommonDto> newAccounts = await CommonReportWorkersService.GetPlayerAccountsToReportByDate(utcDateStart, utcDateEnd, cancellationToken);
                if (newAccounts.Count == 0)
                    return null;

                // These network rows only contribute source/campaign keys; the install count
                // itself comes from the accounts.
                List<NetworkDataReport> netDataReportList = await dbAnalytics.NetworkDataReports
                    .AsNoTracking()
                    .Where(x => x.Date == date)
                    .ToListAsync(cancellationToken);
                
                List<IapTransactionReportCommonDto> iapTransactions = await CommonReportWorkersService.GetPlayerAccountIapTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);

                List<AdRevenueTransactionReportCommonDto> adTransactions = await CommonReportWorkersService.GetAdRevenueTransactionsToReportInfo(newAccounts, currencyRates, cancellationToken);

                // Trimming before the keys are built lets "Camp " and "Camp" merge into one key
                // and match the equality filters below.
                newAccounts.ForEach(x => x.Campaign = x.Campaign?.Trim());
                netDataReportList.ForEach(x => x.Adn_campaign_name = x.Adn_campaign_name?.Trim());
                iapTransactions.ForEach(x => x.Campaign = x.Campaign?.Trim());
                adTransactions.ForEach(x => x.Campaign = x.Campaign?.Trim());
                var paidDataKeys = newAccounts.Select(x => new { x.Source, x.Campaign }).ToList();
                var installDataKeys = netDataReportList.Select(x => new { x.Source, Campaign = x.Adn_campaign_name }).ToList();
                var revenueDataKeys = adTransactions.Select(x => new { x.Source, x.Campaign }).ToList();
                // Union of the keys from accounts, network data and ad revenue, keeping only keys
                // with a non-empty campaign and source that IsPaidSource accepts. Distinct works
                // because anonymous types compare by value. A key with no matching accounts still
                // yields a row, with PaidInstalls of zero.
                var reportKeys = paidDataKeys.Concat(installDataKeys).Concat(revenueDataKeys)
                    .Where(x => !string.IsNullOrEmpty(x.Campaign) && !string.IsNullOrEmpty(x.Source))
                    .Where(x => CommonReportWorkersService.IsPaidSource(x.Source))
                    .Distinct().ToList();

                List<RetentionAccountsByCampaign> retentions = new List<RetentionAccountsByCampaign>();

                foreach (var keyToReport in reportKeys)
                {
                    Logger.LogInformation($"[CreateReport] [{date}] [{keyToReport.Campaign}] [{keyToReport.Source}] Report will be updated");

                    // Lazy query, evaluated again each time it is enumerated. ToDictionary throws
                    // on a duplicate AccountId, which ends the whole date through the catch below.
                    var socialAccounts = newAccounts.Where(x => x.Campaign == keyToReport.Campaign && x.Source == keyToReport.Source);
                    var campAccsDic = socialAccounts.ToDictionary(x => x.AccountId, x => x.UtcCreated);
                    var reportRow = new RetentionAccountsByCampaign()
                    {
                        Date = date,
                        Campaign = keyToReport.Campaign,
                        Source = keyToReport.Source,
                    };

                    // Keys.Contains becomes an IN list over this key's account ids, so the queries
                    // run once per key.
                    var homeScreenAccounts = await dbGame.HomeScreenImpressions.AsNoTracking()
                        .Where(x => campAccsDic.Keys.Contains(x.AccountId))
                        .Select(x => new { x.UtcDate, x.AccountId })
                        .ToListAsync(cancellationToken);

                    // Accounts with no home-screen impressions are absent from this dictionary,
                    // and the retention helper receives it as is.
                    var accountsRetentionDatesDic = homeScreenAccounts.GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.Select(x => x.UtcDate));

                    // Sessions are loaded in full and grouped in memory; accounts with no sessions
                    // have no entry, so they add nothing to the two session-based counts.
                    var sessionsDic = (await dbGame.PlayerSessionStats.AsNoTracking()
                        .Where(x => campAccsDic.Keys.Contains(x.AccountId))
                        .ToListAsync(cancellationToken))
                        .GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.ToList());


                    reportRow.Date = date;
                    reportRow.PaidInstalls = campAccsDic.Count;

                    reportRow.TutorialCompletion = socialAccounts.Where(x => IsFirstTutorialPlayed(x.CompletedTutorials)).Count();
                    // Counts accounts with at least one completed session whose EventSetupId
                    // contains the practice id.
                    reportRow.PracticeMatchCompletion = sessionsDic.Where(x => x.Value.Any(a => a.EventSetupId.Contains(PRACTICE_MATCH_EVENTSETUPID) && a.Completed > 0)).Count();
                    // Sums Completed across all of an account's sessions. Example: with a
                    // threshold of 3, sessions with Completed 1 and 2 reach 3, so the account
                    // counts.
                    reportRow.BotMatchesCompletion = sessionsDic.Where(x => x.Value.Sum(a => a.Completed) >= tutorialBotMatchesCount).Count();
                    // Day-N retention comes from the shared service, which receives each account's
                    // impression dates and its creation time.
                    reportRow.D1Retention = CommonReportWorkersService.GetAccountsRetentionByDay(1, accountsRetentionDatesDic, campAccsDic);
                    reportRow.D3Retention = CommonReportWorkersService.GetAccountsRetentionByDay(3, accountsRetentionDatesDic, campAccsDic);
                    reportRow.D7Retention = CommonReportWorkersService.GetAccountsRetentionByDay(7, accountsRetentionDatesDic, campAccsDic);
                    reportRow.D30Retention = CommonReportWorkersService.GetAccountsRetentionByDay(30, accountsRetentionDatesDic, campAccsDic);

                    retentions.Add(reportRow);
                }
                return retentions;
            }
            catch(Exception e)
            {
                Logger.LogError($"[CreateReportsByFilters] {e}\nDate - {date}");
                // default for this nullable list is null, which CreateReport skips like an empty
                // date.
                return default;
            }        
        }
        #endregion Private methods
        /// <summary>
        /// Returns at once outside the scheduled minute; inside it, it rebuilds and rewrites the
        /// full sheet and then waits 60 seconds.
        /// </summary>
        public async Task CreateReport(
            CancellationToken cancellationToken = default)
        {
            try
            {
                if (!IsReadyForNewReport())
                    return;

                await AnalyticsUtilService.AnalyzeSingularTable();
                await AnalyticsUtilService.AnalyzeGameEventsTable();
                using AsyncServiceScope serviceScope = ScopeFactory.CreateAsyncScope();
                GameContextReadOnly dbReadGame = serviceScope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
                // Used below to limit the currency rates to dates on or after the report start.
                DateOnly startDateOnly = DateOnly.FromDateTime(startDateSpreadsheetReports);
                DateTime utcTimeNow = DateTime.UtcNow;


                // Truncating to midnight makes yesterday a whole calendar day, so today's partial
                // data is left out.
                utcTimeNow = utcTimeNow.Date;
                DateTime utcTimeYesterday = utcTimeNow.AddDays(-1);

                List<DateOnly> datesOnlyToReport = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, utcTimeYesterday);

                // Loaded once and reused for every date instead of being queried per date.
                List<CurrencyRate> currencyRates = await dbReadGame.CurrencyRates
                    .AsNoTracking().Where(x => x.RateDate >= startDateOnly).ToListAsync(cancellationToken);

                List<RetentionAccountsByCampaign> spreadsheetCheckList = new List<RetentionAccountsByCampaign>();
                foreach (DateOnly date in datesOnlyToReport)
                {
                    List<RetentionAccountsByCampaign>? retentionList = await CreateReportsByDate(date, currencyRates, cancellationToken);
                    // Both null (no accounts or a failure) and empty results are skipped, so a
                    // failed date simply has no rows in the rewritten sheet.
                    if (retentionList == null || retentionList.Count() == 0)
                        continue;

                    spreadsheetCheckList.AddRange(retentionList);
                }
                // With nothing collected the sheet is not cleared, and its previous contents
                // remain.
                if (spreadsheetCheckList.Count > 0)
                {
                    // Sorting by date, then source, then campaign fixes the row order on the
                    // sheet.
                    spreadsheetCheckList = spreadsheetCheckList
                        .OrderBy(x => x.Date)
                        .ThenBy(x => x.Source)
                        .ThenBy(x => x.Campaign).ToList();

                    // The clear has to run before the write, or leftover rows from a longer
                    // earlier report would remain below the new data.
                    await ClearSpreadsheetReportValues(cancellationToken);
                    await AppendReportValues(spreadsheetCheckList, cancellationToken);
                }
                // Holding the call for 60 seconds means the clock is past 06:20 when CreateReport
                // returns, so an immediate repeat call fails the time check; cancellation throws
                // here and is logged by the catch below.
                await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
            }
            catch(Exception e)
            {
                Logger.LogError($"[CreateReport] {e}");
            }
        }
    }
}
