/*
 * Builds per-day, per-source counts of how much the reported player accounts played in their first
 * eight days, and writes those counts into a Google Sheets spreadsheet. CreateReport is the only
 * public entry that runs the pipeline, and it does nothing outside the 08:30 UTC minute. When
 * open, it asks the shared report service for the dates from a week ago to yesterday. For each
 * date, CreateReportByDate queries sessions through a scoped read-only game context and folds them
 * into one report row per source. The sorted rows go to UpdateReportSheet, which appends unseen
 * date/source pairs and overwrites existing rows in place.
 */
using Common.Dto.Player;
using Common.Dto.ReportWorkers;
using Common.Services.ReportWorkers;
using WelsaLor.Data;
using Google.Apis.Sheets.v4.Data;
using Microsoft.EntityFrameworkCore;
using static Common.Services.ReportWorkers.CommonReportService;

namespace Common.Services.Reports.Basics;

public class PlayCountByUserAgeReportService
{
    private readonly IConfiguration Configuration;

    private readonly IServiceScopeFactory ScopeFactory;
    private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
    private readonly CommonReportService CommonReportWorkersService;
    private readonly AnalyticsUtilService AnalyticsUtilService;

    private readonly ILogger<PlayCountByUserAgeReportService> Logger;

    /// <summary>
    /// Both sheet settings are read once in the constructor, so a configuration change needs a new
    /// instance to take effect.
    /// </summary>
    private readonly string reportSpreadsheetId;
    private readonly string reportSheetName;
    private readonly DateTime startDateSpreadsheetReports = new DateTime(2023, 11, 14, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Index 0 of the parsed sheet list corresponds to this row, so a list index i maps to sheet
    /// row i + 3.
    /// </summary>
    private const int reportRowIdStart = 3;
    /// <summary>
    /// Matched with Contains in the session query, so any event setup id containing this text is
    /// excluded from every count.
    /// </summary>
    private const string firstTutorialEventSetupId = "tutorial_01";
    /// <summary>
    /// Matched by exact equality and only used to set the practice-match flag per account.
    /// </summary>
    private const string practiceMatchEventSetupId = "tutorial_02";
        
    public PlayCountByUserAgeReportService(
        IServiceScopeFactory scopeFactory,
        ILoggerFactory loggerFactory,
        IConfiguration config,
        AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper, 
        CommonReportService commonReportWorkersService,
        AnalyticsUtilService analyticsUtilService)
    {
        Configuration = config;
        ScopeFactory = scopeFactory;

        reportSpreadsheetId = Configuration.GetValue<string>("Reports:PlayCountByUserAge:SpreadsheetId");
        reportSheetName = Configuration.GetValue<string>("Reports:PlayCountByUserAge:SheetName");

        CommonReportWorkersService = commonReportWorkersService; 
        ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper; 
        
        Logger = loggerFactory.CreateLogger<PlayCountByUserAgeReportService>();
        AnalyticsUtilService = analyticsUtilService;
    }

    /// <summary>
    /// Reads sheet rows back into report objects; UpdateReportSheet only relies on Date and Source
    /// from them for matching. A row whose first cell is not a parsable date makes DateOnly.Parse
    /// throw, which UpdateReportSheet's catch logs and which aborts that whole sheet update.
    /// </summary>
    private List<PlayCountByUserAgeReport> ReportMapFromRangeData(IList<IList<object>> values)
    {
        var reports = new List<PlayCountByUserAgeReport>();

        foreach (var row in values)
        {
            var item = new PlayCountByUserAgeReport()
            {
                Date = DateOnly.Parse(row[0].ToString()),
                Source = row[1].ToString(),
                NewAccountsCount = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 2),
                PracticeMatchCount = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 3),
                
                PlayCountD0 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 4),
                PlayCountD1 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 5),
                PlayCountD2 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 6),
                PlayCountD3 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 7),
                PlayCountD4 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 8),
                PlayCountD5 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 9),
                PlayCountD6 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 10),
                
                MatchCountD0 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 11),
                MatchCountD1 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 12),
                MatchCountD2 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 13),
                MatchCountD3 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 14),
                MatchCountD4 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 15),
                MatchCountD5 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 16),
                MatchCountD6 = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 17),
            };

            reports.Add(item);
        }

        return reports;
    }

    /// <summary>
    /// Produces a single-row range of 20 values in the order Date, Source, new accounts, practice
    /// matches, PlayCount D0–D7, MatchCount D0–D7, which is exactly the width of columns A through
    /// T used by every range in this class.
    /// </summary>
    public static IList<IList<object>> MapToRangeData(PlayCountByUserAgeReport item)
    {
        var columns = new List<object>
        {
            item.Date,
            item.Source,
            item.NewAccountsCount,
            item.PracticeMatchCount,
            
            item.PlayCountD0,
            item.PlayCountD1,
            item.PlayCountD2,
            item.PlayCountD3,
            item.PlayCountD4,
            item.PlayCountD5,
            item.PlayCountD6, 
            item.PlayCountD7, 
            
            item.MatchCountD0,
            item.MatchCountD1,
            item.MatchCountD2,
            item.MatchCountD3,
            item.MatchCountD4,
            item.MatchCountD5,
            item.MatchCountD6,
            item.MatchCountD7,
        };
            
        return new List<IList<object>> { columns };
    }


    /// <summary>
    /// Reads everything from the first data row to the end of column T; a null response from the
    /// helper yields an empty list, so callers treat an empty sheet as having no existing rows.
    /// </summary>
    private async Task<List<PlayCountByUserAgeReport>> GetParsedCurrentSpreadsheetValues(CancellationToken cancellationToken = default)
    {
        var result = new List<PlayCountByUserAgeReport>();
        
        var range =  $"{reportSheetName}!A{reportRowIdStart}:T";
        var range_data = await ReportServiceGoogleSheetHelper.GetCurrentSpreadsheetValues(range, reportSpreadsheetId, cancellationToken);
        if (range_data != null)
        {
            result = ReportMapFromRangeData(range_data);
        }

        return result;
    }

    /// <summary>
    /// Upserts the computed rows keyed by Date plus Source: missing pairs are appended one at a
    /// time, found pairs are collected and rewritten in one batch call. Any exception is logged and
    /// swallowed, so appends already made before a failure stay in the sheet.
    /// </summary>
    private async Task UpdateReportSheet(
        List<PlayCountByUserAgeReport> calculatedReports, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            var spreadsheetCheckList = await GetParsedCurrentSpreadsheetValues(cancellationToken);
            
            var reportsToBatchUpdate = new Dictionary<int, PlayCountByUserAgeReport>();
            
            foreach (var calculatedReport in calculatedReports)
            {
                // The index is into the freshly parsed list, which starts at sheet row 3, so it
                // can later be turned into an absolute row number.
                var existingReportIndex =
                    spreadsheetCheckList.FindIndex(x => x.Date == calculatedReport.Date && x.Source == calculatedReport.Source);
                if (existingReportIndex == -1)
                {
                    // Appending to the whole A:T range lets the Sheets API place the row after the
                    // last filled row of the table.
                    var range = $"{reportSheetName}!A:T";
                    var body = new ValueRange()
                    {
                        Values = MapToRangeData(calculatedReport)
                    };

                    await ReportServiceGoogleSheetHelper.AppendToSpreadsheet(range, body, reportSpreadsheetId, cancellationToken);

                    // Re-reading after each append keeps the index list aligned with the sheet, so
                    // a later report with the same Date and Source finds the new row instead of
                    // appending again.
                    spreadsheetCheckList = await GetParsedCurrentSpreadsheetValues(cancellationToken);
                }
                else
                {
                    // Keyed by list index; Dictionary.Add throws if two computed reports resolve
                    // to the same existing row.
                    reportsToBatchUpdate.Add(existingReportIndex, calculatedReport);
                }
            }

            if (reportsToBatchUpdate.Count > 0)
            {
                var batchUpdateData = new List<ValueRange>();

                foreach (var (existingReportIndex, calculatedReport) in reportsToBatchUpdate)
                {
                    // Example: a match at index 0 becomes row 3, giving the range "Sheet!A3:T3",
                    // which overwrites exactly that row's 20 cells.
                    var rowId = existingReportIndex + reportRowIdStart;
                        
                    var valueRange = new ValueRange()
                    {
                        Range = $"{reportSheetName}!A{rowId}:T{rowId}",
                        Values = MapToRangeData(calculatedReport),
                    };
                        
                    batchUpdateData.Add(valueRange);
                }
                
                await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(
                    batchUpdateData,
                    reportSpreadsheetId,
                    cancellationToken);
            }
        }
        catch (Exception exception)
        {
            Logger.LogError($"[UpdateReportSheet] Failed to update sheet {exception}");
        }
    }

    /// <summary>
    /// Stores a day's session count into the matching MatchCount property; valid days are 0 to 7,
    /// and the caller's loop never passes anything outside that range.
    /// </summary>
    private void SetPlayedCountByDay(PlayCountByUserAgeDto model, int day, int playedCount)
    {
        switch (day)
        {
            case 0:
                model.MatchCountD0 = playedCount;
                break;
            case 1:
                model.MatchCountD1 = playedCount;
                break;
            case 2:
                model.MatchCountD2 = playedCount;
                break;
            case 3:
                model.MatchCountD3 = playedCount;
                break;
            case 4:
                model.MatchCountD4 = playedCount;
                break;
            case 5:
                model.MatchCountD5 = playedCount;
                break;
            case 6:
                model.MatchCountD6 = playedCount;
                break;
            case 7:
                model.MatchCountD7 = playedCount;
                break;
            default:
                throw new NotImplementedException();
        }
    }
/// <summary>
/// Computes the report rows for accounts returned for one UTC calendar day. It returns null when
/// there are no such accounts or when anything throws, and the caller skips null or empty results.
/// Sessions are counted per day relative to each account's creation date.
/// </summary>
private async Task<List<PlayCountByUserAgeReport>?> CreateReportByDate(
        DateOnly date, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            // TimeOnly.MaxValue makes the end bound inclusive up to the last tick of the day.
            var startDate = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            var endDate = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);

            var scope = ScopeFactory.CreateAsyncScope();
            await using (scope.ConfigureAwait(false))
            {
                var gameContext = scope.ServiceProvider.GetRequiredService<GameContextReadOnly>();

                var playerAccounts = await CommonReportWorkersService.GetPlayerAccountsToReportByDate(startDate, endDate, cancellationToken);
                // Returning null here also avoids running the session query with an empty id list.
                if (playerAccounts.Count == 0)
                {
                    return null;    
                }
                
                // Sessions are fetched up to the end of the seventh day after the report date,
                // which covers day offsets 0 through 7 for accounts created on that date.
                var playerSessionMaxDate = date.AddDays(7).ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);
                var playerAccountIds = playerAccounts.Select(x => x.AccountId).ToList();

                // Only sessions with a game session, a non-empty disconnect reason and an event
                // setup id not containing the first tutorial id are loaded; the id list is
                // translated into an IN filter by EF Core.
                var playerSessions = await gameContext.PlayerSession
                    .AsNoTracking()
                    .Where(x => x.GameSession != null 
                                && !x.GameSession.EventSetupId.Contains(firstTutorialEventSetupId)
                                && x.GameSession.Date <= playerSessionMaxDate
                                && playerAccountIds.Contains(x.PlayerAccountId)
                                && !String.IsNullOrEmpty(x.DisconnectReason))
                    .Select(x => new
                    {
                        x.PlayerAccountId,
                        EventSetupId = x.GameSession.EventSetupId,
                        Date = x.GameSession.Date
                    })
                    .ToListAsync(cancellationToken);

                // Grouping in memory gives an O(1) lookup per account in the loop below.
                var sessionsGroupedByPlayerAccount = playerSessions
                    .GroupBy(x => x.PlayerAccountId)
                    .ToDictionary(x => x.Key,
                        y => y.ToList());
                
                var model = new List<PlayCountByUserAgeDto>();
                
                foreach (var playerAccount in playerAccounts)
                {
                    var item = new PlayCountByUserAgeDto
                    {
                        AccountId = playerAccount.AccountId,
                        Source = playerAccount.Source ?? ""
                    };

                    // Accounts without any matching session still count toward NewAccountsCount,
                    // with all day counts left at their defaults.
                    if (!sessionsGroupedByPlayerAccount.TryGetValue(playerAccount.AccountId, out var accountSessions))
                    {
                        model.Add(item);
                        continue;
                    }

                    var practiceMatchSession = accountSessions
                        .FirstOrDefault(x => x.EventSetupId == practiceMatchEventSetupId);

                    item.PracticeMatch = practiceMatchSession != null;
                    
                    // This filter drops every id containing "tutorial", so the practice match
                    // (tutorial_02) sets the flag above but never adds to a day count.
                    var sessionsCountPerDay = accountSessions
                        .Where(x => !x.EventSetupId.Contains("tutorial"))
                        .GroupBy(x => x.Date.Date)
                        .ToDictionary(x => x.Key, y => y.Count());

                    // Only the date part is kept so it can be compared with the session dates
                    // grouped by Date.Date.
                    var createdDate = playerAccount.UtcCreated.Date;

                    int maxSessionDays = 8;
                    // Eight offsets, 0 to 7. Example: an account created on the 10th with two
                    // sessions on the 12th gets MatchCountD2 = 2; TryGetValue leaves 0 for days
                    // without sessions.
                    for (var i = 0; i < maxSessionDays; i++)
                    {
                        var sessionDate = createdDate.AddDays(i);

                        sessionsCountPerDay.TryGetValue(sessionDate, out int dateSessionsCount);
                        
                        SetPlayedCountByDay(item, i, dateSessionsCount);
                    }
                    
                    model.Add(item);
                }

                // Per source, MatchCountDn sums sessions and PlayCountDn counts accounts with at
                // least one session that day. Example: three accounts with D1 counts 2, 0 and 5
                // give MatchCountD1 = 7 and PlayCountD1 = 2. A null Source was mapped to an empty
                // string above, so no dictionary key is null.
                return model
                    .GroupBy(x => x.Source).ToDictionary(x => x.Key, y => y.ToList())
                    .Select(x => new PlayCountByUserAgeReport()
                    {
                        Date = date,
                        Source = x.Key,
                        PracticeMatchCount = x.Value.Where(a => a.PracticeMatch).Count(),
                        NewAccountsCount = x.Value.Count,
                    
                        MatchCountD0 = x.Value.Select(a => a.MatchCountD0).Sum(),
                        MatchCountD1 = x.Value.Select(a => a.MatchCountD1).Sum(),
                        MatchCountD2 = x.Value.Select(a => a.MatchCountD2).Sum(),
                        MatchCountD3 = x.Value.Select(a => a.MatchCountD3).Sum(),
                    
                        MatchCountD4 = x.Value.Select(a => a.MatchCountD4).Sum(),
                        MatchCountD5 = x.Value.Select(a => a.MatchCountD5).Sum(),
                        MatchCountD6 = x.Value.Select(a => a.MatchCountD6).Sum(),
                        MatchCountD7 = x.Value.Select(a => a.MatchCountD7).Sum(),
                        
                        PlayCountD0 = x.Value.Where(a => a.MatchCountD0 > 0).Count(),
                        PlayCountD1 = x.Value.Where(a => a.MatchCountD1 > 0).Count(),
                        PlayCountD2 = x.Value.Where(a => a.MatchCountD2 > 0).Count(),
                        PlayCountD3 = x.Value.Where(a => a.MatchCountD3 > 0).Count(),
                        PlayCountD4 = x.Value.Where(a => a.MatchCountD4 > 0).Count(),
                        PlayCountD5 = x.Value.Where(a => a.MatchCountD5 > 0).Count(),
                        PlayCountD6 = x.Value.Where(a => a.MatchCountD6 > 0).Count(),
                        PlayCountD7 = x.Value.Where(a => a.MatchCountD7 > 0).Count(),
                        
                    }).ToList();
            }
        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReportByDate] Failed {e}");
        }

        return null;
    }

    /// <summary>
    /// True only during the single minute 08:30 UTC; the hour and minute are read from two separate
    /// UtcNow calls.
    /// </summary>
    private bool IsReadyForNewReport()
    {
        if (DateTime.UtcNow.Hour != 8)
        {
            return false;
        }

        if (DateTime.UtcNow.Minute != 30)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Whenever the time gate is open, this runs the whole collect-and-write cycle for the last
    /// seven days. It never rethrows, including cancellation during the final delay.
    /// </summary>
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

            // Passes a window from seven days ago to yesterday in UTC, so the current partial day
            // is never reported.
            var datesToCollect = CommonReportWorkersService.GetDatesOnlyToReport(DateTime.UtcNow.Date.AddDays(-7),
                DateTime.UtcNow.Date.AddDays(-1));

            var spreadsheetCheckList = new List<PlayCountByUserAgeReport>();

            foreach (var date in datesToCollect)
            {
                Logger.LogInformation($"[CreateReport] [{date}] Report will be downloaded");

                List<PlayCountByUserAgeReport>? report = await CreateReportByDate(date, cancellationToken);

                if (report?.Count > 0)
                {
                    spreadsheetCheckList.AddRange(report);
                }
            }

            if (spreadsheetCheckList.Count > 0)
            {
                // Sorting by date then source fixes the order in which new rows get appended to
                // the sheet.
                spreadsheetCheckList = spreadsheetCheckList
                    .OrderBy(x => x.Date)
                    .ThenBy(x => x.Source)
                    .ToList();
                    
                await UpdateReportSheet(spreadsheetCheckList, cancellationToken);
            }
                
            // Waiting a full minute after a run means the call returns only after 08:30 has
            // passed, so an immediate repeat call sees the gate closed instead of reporting twice.
            await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReport] Failed {e}");
        }
    }    
}
