/*
 * Builds a daily retention report for newly created player accounts and writes it into two sheets
 * of one Google spreadsheet. CreateReport does work only during the minute 08:01 UTC. It refreshes
 * analytics tables and reads a bot-match threshold from the game constants. It then calls
 * CreateReportByDate for each date that CommonReportService returns between a fixed start date and
 * yesterday. Each per-date call opens its own scope and read-only game context, and counts
 * installs by source, tutorial, practice and bot-match completion, and D1/D3/D7/D30 retention for
 * all and for paid accounts. The collected rows are sorted by date, both sheets are cleared from
 * row 3 down, and all values are written in one batch: ratios go to the retention sheet and raw
 * counts to the accounts sheet.
 */
using Common.Abstraction.Services;
using Common.Data.Entities.GameContext;
using Common.Dto.ReportWorkers;
using Common.Services.ReportWorkers;
using Microsoft.EntityFrameworkCore;
using Google.Apis.Sheets.v4.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Common.Services.Reports.Basics
{
    /// <summary>
    /// Apart from the configuration read in the constructor, the class holds no state between runs,
    /// and every database read goes through a scope created from ScopeFactory.
    /// </summary>
    public class RetentionReportService
    {
        private readonly IConfiguration Configuration;
        private readonly IServiceScopeFactory ScopeFactory;

        private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
        private readonly CommonReportService CommonReportWorkersService;
        private readonly AnalyticsUtilService AnalyticsUtilService;
        private readonly ILogger<RetentionReportService> Logger;

        /// <summary>
        /// Read once from the Reports:Retention configuration section. The sheet names are placed
        /// directly into A1 ranges, so they must match the tab names in the spreadsheet.
        /// </summary>
        private readonly string reportSpreadsheetId;
        private readonly string reportRetentionSheet;
        private readonly string reportAccountsSheet;
        /// <summary>
        /// Lower bound of the date range passed to GetDatesOnlyToReport; the upper bound is
        /// yesterday in UTC.
        /// </summary>
        private readonly DateTime startDateSpreadsheetReports = new DateTime(2023, 10, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Compared with Contains against a session's EventSetupId, so any setup id that includes
        /// this text counts as a practice match.
        /// </summary>
        private const string PRACTICE_MATCH_EVENTSETUPID = "tutorial_02";
        /// <summary>
        /// First data row on both sheets. Rows 1 and 2 are never cleared or written.
        /// </summary>
        private const int reportRowIdStart = 3;


        /// <summary>
        /// Configuration values are copied into readonly fields here, so this instance does not see
        /// later configuration changes.
        /// </summary>
        public RetentionReportService(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory, IConfiguration config, AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper, CommonReportService commonReportWorkersService, AnalyticsUtilService analyticsUtilService)
        {
            Configuration = config;
            ScopeFactory = scopeFactory;

            reportSpreadsheetId = Configuration.GetValue<string>("Reports:Retention:SpreadsheetId");
            reportRetentionSheet = Configuration.GetValue<string>("Reports:Retention:RetentionSheet");
            reportAccountsSheet = Configuration.GetValue<string>("Reports:Retention:AccountsSheet");

            CommonReportWorkersService = commonReportWorkersService;

            ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
            Logger = loggerFactory.CreateLogger<RetentionReportService>();
            this.AnalyticsUtilService = analyticsUtilService;
        }

        /// <summary>
        /// Each range, such as "Retention!A3:P", has no end row, so columns A to P are emptied from
        /// row 3 to the bottom of the sheet. Returns true only when both clears succeed, but
        /// CreateReport ignores the result and writes even after a failed clear.
        /// </summary>
        private async Task<bool> ClearSpreadsheetReportValues(CancellationToken cancellationToken = default)
        {
            var intervalStartRange = $"{reportRetentionSheet}!A{reportRowIdStart}:P";
            var clearedRetentionSheet = await ReportServiceGoogleSheetHelper.ClearSpreadsheet(intervalStartRange, reportSpreadsheetId, cancellationToken);

            intervalStartRange = $"{reportAccountsSheet}!A{reportRowIdStart}:P";
            var clearedAccountsSheet = await ReportServiceGoogleSheetHelper.ClearSpreadsheet(intervalStartRange, reportSpreadsheetId, cancellationToken);

            return clearedRetentionSheet && clearedAccountsSheet;
        }

        /// <summary>
        /// Row i of the list goes to sheet row 3 + i on both sheets, so with rows sorted by date
        /// the earliest date lands on row 3. Every range is collected first and sent in a single
        /// batch call. Exceptions are logged and not rethrown, so the caller cannot tell that the
        /// write failed.
        /// </summary>
        private async Task AppendReportValues(List<RetentionReport> reportRows, CancellationToken cancellationToken = default)
        {
            try
            {
                var data = new List<ValueRange>();

                for (int i = 0; i < reportRows.Count; i++)
                {
                    var rowId = reportRowIdStart + i;

                    // The retention sheet gets ratios. A retention ratio of zero is written as an
                    // empty string, so the cell is left blank. Completion columns F to H keep
                    // their zeros.
                    var retentionSheetValues = new Dictionary<string, object> {
                        { "A", reportRows[i].Date},
                        { "B", reportRows[i].NewAccounts},
                        { "C", reportRows[i].PaidInstalls},
                        { "D", reportRows[i].OrganicInstalls},
                        { "E", reportRows[i].UnattributedInstalls},
                        { "F", reportRows[i].TutorialCompletionPercentage},
                        { "G", reportRows[i].PracticeMatchCompletionPercentage},
                        { "H", reportRows[i].BotMatchesCompletionPercentage},
                        { "I", reportRows[i].D1RetentionPercentage == 0 ? "" : reportRows[i].D1RetentionPercentage},
                        { "J", reportRows[i].D3RetentionPercentage == 0 ? "" : reportRows[i].D3RetentionPercentage},
                        { "K", reportRows[i].D7RetentionPercentage == 0 ? "" : reportRows[i].D7RetentionPercentage},
                        { "L", reportRows[i].D30RetentionPercentage == 0 ? "" : reportRows[i].D30RetentionPercentage},
                        { "M", reportRows[i].D1PaidRetentionPercentage == 0 ? "" : reportRows[i].D1PaidRetentionPercentage},
                        { "N", reportRows[i].D3PaidRetentionPercentage == 0 ? "" : reportRows[i].D3PaidRetentionPercentage},
                        { "O", reportRows[i].D7PaidRetentionPercentage == 0 ? "" : reportRows[i].D7PaidRetentionPercentage},
                        { "P", reportRows[i].D30PaidRetentionPercentage == 0 ? "" : reportRows[i].D30PaidRetentionPercentage},
                    };

                    // Same column layout as the retention sheet, but columns F to P hold counts
                    // instead of ratios, with the same blanking of zero retention counts.
                    var accountsSheetValues = new Dictionary<string, object> {
                        { "A", reportRows[i].Date},
                        { "B", reportRows[i].NewAccounts},
                        { "C", reportRows[i].PaidInstalls},
                        { "D", reportRows[i].OrganicInstalls},
                        { "E", reportRows[i].UnattributedInstalls},
                        { "F", reportRows[i].TutorialCompletion},
                        { "G", reportRows[i].PracticeMatchCompletion},
                        { "H", reportRows[i].BotMatchesCompletion},
                        { "I", reportRows[i].D1Retention == 0 ? "" : reportRows[i].D1Retention},
                        { "J", reportRows[i].D3Retention == 0 ? "" : reportRows[i].D3Retention},
                        { "K", reportRows[i].D7Retention == 0 ? "" : reportRows[i].D7Retention},
                        { "L", reportRows[i].D30Retention == 0 ? "" : reportRows[i].D30Retention},
                        { "M", reportRows[i].D1PaidRetention == 0 ? "" : reportRows[i].D1PaidRetention},
                        { "N", reportRows[i].D3PaidRetention == 0 ? "" : reportRows[i].D3PaidRetention},
                        { "O", reportRows[i].D7PaidRetention == 0 ? "" : reportRows[i].D7PaidRetention},
                        { "P", reportRows[i].D30PaidRetention == 0 ? "" : reportRows[i].D30PaidRetention},
                    };

                    // Ranges for both sheets and the same rowId go into one list, so a single
                    // batch call updates both sheets.
                    data.AddRange(ReportServiceGoogleSheetHelper.ReportMapToRangeData(reportRetentionSheet, retentionSheetValues, rowId));
                    data.AddRange(ReportServiceGoogleSheetHelper.ReportMapToRangeData(reportAccountsSheet, accountsSheetValues, rowId));
                }

                await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(data, reportSpreadsheetId, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError($"[AppendReportValues] Failed to append values {ex}");
            }
        }

        /// <summary>
        /// Any call outside 08:01 UTC returns false, and CreateReport then exits without doing any
        /// work.
        /// </summary>
        private bool IsReadyForNewReport()
        {
            if (DateTime.UtcNow.Hour != 8)
            {
                return false;
            }

            if (DateTime.UtcNow.Minute != 1)
            {
                return false;
            }

            return true;
        }

        public async Task CreateReport(CancellationToken cancellationToken = default)
        {
            try
            {
                if (!IsReadyForNewReport())
                {
                    return;
                }
                await AnalyticsUtilService.AnalyzeSingularTable();
                await AnalyticsUtilService.AnalyzeGameEventsTable();

                // The game-data service is scoped, so this singleton takes it from a scope of its own.
                await using var gameDataScope = ScopeFactory.CreateAsyncScope();
                var constants = await gameDataScope.ServiceProvider.GetRequiredService<IGameDataService>().GetConstants();
                // Passed on as the decimal threshold that summed completed sessions must reach for
                // an account to count as having completed the bot matches.
                var tutorialBotMatchesCount = constants["tutorial_bot_matches"];

                // The range ends yesterday in UTC, so the current, still partial day is never
                // reported.
                var datesList = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, DateTime.UtcNow.Date.AddDays(-1));
                var spreadsheetCheckList = new List<RetentionReport>();
                foreach (var d in datesList)
                {
                    Logger.LogInformation($"[CreateReport] [{d}] Report will be downloaded");

                    var report = await CreateReportByDate(d, tutorialBotMatchesCount, cancellationToken);

                    // A null result means the date had no new accounts or its computation failed.
                    // That date gets no row, and later dates move up one row on the sheet.
                    if (report != null)
                    {
                        spreadsheetCheckList.Add(report);
                    }
                }

                // When no date produced a row, the sheets are left unchanged instead of being
                // emptied.
                if (spreadsheetCheckList.Count > 0)
                {
                    spreadsheetCheckList = spreadsheetCheckList.OrderBy(x => x.Date).ToList();

                    // Clearing before writing removes rows left over from an earlier run that had
                    // more dates than this one.
                    await ClearSpreadsheetReportValues(cancellationToken);
                    await AppendReportValues(spreadsheetCheckList, cancellationToken);
                }

                // Work began no earlier than 08:01:00, so after this delay the clock is past that
                // minute, and an immediate next call returns early instead of building the report
                // twice.
                await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the method never throws to its caller.
                Logger.LogError($"[CreateReport] Failed {ex}");
            }
        }

        /// <summary>
        /// Checks bit 0 of the completed-tutorials bitmask. For example, 5 (binary 101) gives true,
        /// 4 gives false, and null gives false.
        /// </summary>
        private bool IsFirstTutorialPlayed(ulong? completedTutorials)
        {
            if (completedTutorials == null)
            {
                return false;
            }

            ulong firstQuestFlag = 1; 
            return (completedTutorials & firstQuestFlag) == firstQuestFlag;
        }

        private async Task<RetentionReport?> CreateReportByDate(DateOnly date, decimal tutorialBotMatchesCount, CancellationToken cancellationToken = default)
        {
            try
            {
                // Covers the whole UTC day, from 00:00:00 to 23:59:59.9999999, as bounds for the
                // account query.
                var dtStart = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
                var dtEnd = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);

                // A new scope per date, disposed at the end of the method, gives each date its own
                // read-only context.
                await using var scope = ScopeFactory.CreateAsyncScope();

                var gameContext = scope.ServiceProvider.GetRequiredService<WelsaLor.Data.GameContextReadOnly>();

                var newPlayerAccountAll = await CommonReportWorkersService.GetPlayerAccountsToReportByDate(dtStart, dtEnd, cancellationToken);
                if (newPlayerAccountAll.Count == 0)
                {
                    return null;
                }

                // Maps AccountId to creation time for paid-source accounts only. A duplicate
                // AccountId would make ToDictionary throw, and the catch would then return null
                // for the whole date.
                var newPlayerAccountPaid = newPlayerAccountAll.Where(x => CommonReportWorkersService.IsPaidSource(x.Source)).ToDictionary(x => x.AccountId, x => x.UtcCreated);

                //we will need this to determine if a player visited the home screen within 30 days since install day
                var newAccountsDic = newPlayerAccountAll.ToDictionary(x => x.AccountId, x => x.UtcCreated);

                // Loads every home-screen impression for these accounts, with no date limit. The
                // day windows are applied later by GetAccountsRetentionByDay.
                var homeScreenImpressions = await gameContext.HomeScreenImpressions
                   .AsNoTracking()
                   .Where(x => newAccountsDic.Keys.Contains(x.AccountId))
                   .Select(x => new { x.UtcDate, x.AccountId })
                   .ToListAsync(cancellationToken);

                // Accounts with no impressions are absent from this map.
                var playerAccountsGrouped = homeScreenImpressions.GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.Select(x => x.UtcDate));

                // Loads full session rows for all new accounts of the date.
                var sessions = await gameContext.PlayerSessionStats
                    .AsNoTracking()
                    .Where(x => newAccountsDic.Keys.Contains(x.AccountId))
                    .ToListAsync(cancellationToken);

                var playerSessionGrouped = sessions.GroupBy(x => x.AccountId).ToDictionary(x => x.Key, y => y.ToList());


                var report = new RetentionReport();

                report.Date = date;

                report.NewAccounts = newPlayerAccountAll.Count;
                report.PaidInstalls = newPlayerAccountPaid.Count;
                report.OrganicInstalls = newPlayerAccountAll.Where(x => CommonReportWorkersService.IsOrganicSource(x.Source)).Count();
                report.UnattributedInstalls = newPlayerAccountAll.Where(x => CommonReportWorkersService.IsUnattributedSource(x.Source)).Count();

                report.TutorialCompletion = (decimal)newPlayerAccountAll.Where(x => IsFirstTutorialPlayed(x.CompletedTutorials)).Count();
                // Decimal division, so for example 40 completions out of 200 accounts gives 0.2.
                // The divisor cannot be zero because of the early return above.
                report.TutorialCompletionPercentage = (report.TutorialCompletion / newPlayerAccountAll.Count);

                // Counts accounts with at least one session whose EventSetupId contains the
                // practice id and whose Completed value is above 0. Accounts with no sessions are
                // not in the map and are not counted.
                report.PracticeMatchCompletion = (decimal)playerSessionGrouped.Where(x => x.Value.Any(x => x.EventSetupId.Contains(PRACTICE_MATCH_EVENTSETUPID) && x.Completed > 0)).Count();
                report.PracticeMatchCompletionPercentage = (report.PracticeMatchCompletion / newPlayerAccountAll.Count);

                // Sums Completed across all of an account's sessions, whatever their event setup.
                // For example, with a threshold of 3, sessions with Completed 1 and 2 make the
                // account count.
                report.BotMatchesCompletion = playerSessionGrouped.Where((x) => x.Value.Sum(a => a.Completed) >= tutorialBotMatchesCount).Count();
                report.BotMatchesCompletionPercentage = report.BotMatchesCompletion / (decimal)newPlayerAccountAll.Count;

                // Each call receives the day offset, the impression dates per account and the map
                // of account to creation time; the helper returns the retention count.
                report.D1Retention = CommonReportWorkersService.GetAccountsRetentionByDay(1, playerAccountsGrouped, newAccountsDic);
                report.D3Retention = CommonReportWorkersService.GetAccountsRetentionByDay(3, playerAccountsGrouped, newAccountsDic);
                report.D7Retention = CommonReportWorkersService.GetAccountsRetentionByDay(7, playerAccountsGrouped, newAccountsDic);
                report.D30Retention = CommonReportWorkersService.GetAccountsRetentionByDay(30, playerAccountsGrouped, newAccountsDic);

                // Always true at this point because of the early return, so all four ratios are
                // set.
                if (newPlayerAccountAll.Count > 0)
                {
                    report.D1RetentionPercentage = report.D1Retention / newPlayerAccountAll.Count;
                    report.D3RetentionPercentage = report.D3Retention / newPlayerAccountAll.Count;
                    report.D7RetentionPercentage = report.D7Retention / newPlayerAccountAll.Count;
                    report.D30RetentionPercentage = report.D30Retention / newPlayerAccountAll.Count;
                }

                report.D1PaidRetention = CommonReportWorkersService.GetAccountsRetentionByDay(1, playerAccountsGrouped, newPlayerAccountPaid);
                report.D3PaidRetention = CommonReportWorkersService.GetAccountsRetentionByDay(3, playerAccountsGrouped, newPlayerAccountPaid);
                report.D7PaidRetention = CommonReportWorkersService.GetAccountsRetentionByDay(7, playerAccountsGrouped, newPlayerAccountPaid);
                report.D30PaidRetention = CommonReportWorkersService.GetAccountsRetentionByDay(30, playerAccountsGrouped, newPlayerAccountPaid);

                // Required because a date can have new accounts but no paid ones. In that case the
                // paid ratios stay unset instead of dividing by zero.
                if (newPlayerAccountPaid.Count > 0)
                {
                    report.D1PaidRetentionPercentage = report.D1PaidRetention / newPlayerAccountPaid.Count;
                    report.D3PaidRetentionPercentage = report.D3PaidRetention / newPlayerAccountPaid.Count;
                    report.D7PaidRetentionPercentage = report.D7PaidRetention / newPlayerAccountPaid.Count;
                    report.D30PaidRetentionPercentage = report.D30PaidRetention / newPlayerAccountPaid.Count;
                }

                return report;

            }
            catch (Exception ex)
            {
                // Returning null makes CreateReport skip this date rather than abort the whole
                // run.
                Logger.LogError($"[CreateReportByDate] Failed {ex}");
                return null;
            }
        }
    }
}
