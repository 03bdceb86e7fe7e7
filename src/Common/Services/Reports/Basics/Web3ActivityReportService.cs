/*
 * Keeps a Google Sheet of daily Web3 activity figures up to date: wallet-linked and wallet-less
 * newcomers, daily actives split by wallet, arena participation, lending counts, and crown and
 * fiat spending. CreateReport acts only during the 00:00 UTC minute. It reads the rows already in
 * the sheet from row 3 down and builds a row with CreateReportByDate for each day from the fixed
 * start through yesterday that is missing. It then merges and sorts all rows by date, clears the
 * range and writes it back. Each day's figures come from a read-only game database context in a
 * fresh scope and from VerkoClient. A day that fails is skipped, so it stays missing and is
 * attempted again on a later run.
 */
using Common.Dto.ReportWorkers;
using Common.Services.ReportWorkers;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VerkoSdk;
using VerkoSdk.ApiModels.GameEconomy;
using Common.Data.Entities.GameContext;

namespace Common.Services.Reports.Basics;

public class Web3ActivityReportService
{
    private readonly IConfiguration Configuration;
    private readonly IServiceScopeFactory ScopeFactory;
    private readonly AnalyticsReportsServiceGoogleSheetHelper ReportServiceGoogleSheetHelper;
    private readonly CommonReportService CommonReportWorkersService;
    private readonly VerkoClient verkoClient;
    
    private readonly ILogger<Web3ActivityReportService> Logger;
    private readonly string reportSpreadsheetId;
    private readonly string reportSheetName;
    
    /// <summary>
    /// First sheet row holding data; every read, clear and write starts here, so the rows above it
    /// are never touched.
    /// </summary>
    private const int reportRowIdStart = 3;

    /// <summary>
    /// Earliest day CreateReport considers; no row is ever generated for days before it.
    /// </summary>
    private readonly DateTime startDateSpreadsheetReports = new DateTime(2023, 10, 1, 0, 0, 0, DateTimeKind.Utc);

    public Web3ActivityReportService(
        IServiceScopeFactory scopeFactory,
        ILoggerFactory loggerFactory,
        IConfiguration config,
        AnalyticsReportsServiceGoogleSheetHelper reportServiceGoogleSheetHelper,
        CommonReportService commonReportWorkersService,
        VerkoClient verkoClient)
    {
        this.Configuration = config;
        this.ScopeFactory = scopeFactory;
        // Both values are read once here from the Reports:Web3ActivityReport section and used to
        // build every range string below.
        this.reportSpreadsheetId = Configuration.GetValue<string>("Reports:Web3ActivityReport:SpreadsheetId")!;
        this.reportSheetName = Configuration.GetValue<string>("Reports:Web3ActivityReport:SheetName")!;

        this.CommonReportWorkersService = commonReportWorkersService;
        this.ReportServiceGoogleSheetHelper = reportServiceGoogleSheetHelper;
        this.Logger = loggerFactory.CreateLogger<Web3ActivityReportService>();
        this.verkoClient = verkoClient;
    }
    
    private async Task<bool> ClearSpreadsheetReportValues(CancellationToken cancellationToken = default)
    {
        // Columns A to R match the 18 fields AppendReportValues writes, and the range has no end
        // row, so every data row is cleared however long the sheet has grown.
        string rangeData = $"{reportSheetName}!A{reportRowIdStart}:R";
        return await ReportServiceGoogleSheetHelper.ClearSpreadsheet(rangeData, reportSpreadsheetId,
            cancellationToken);
    }

    /// <summary>
    /// Writes the rows in list order, with item i going to sheet row i + reportRowIdStart, so the
    /// first item lands on row 3 and the fifth on row 7. Exceptions are logged and not rethrown.
    /// CreateReport clears the range before calling this, so a failed write leaves the data rows
    /// empty until a later run writes them again.
    /// </summary>
    private async Task AppendReportValues(List<Web3ActivityReportServiceDto> reportRows, CancellationToken cancellationToken = default)
    {
        try
        {
            List<Google.Apis.Sheets.v4.Data.ValueRange> updateSpreadsheetValueRange = new List<Google.Apis.Sheets.v4.Data.ValueRange>();

            for (int i = 0; i < reportRows.Count; i++)
            {
                int rowId = i + reportRowIdStart;

                // Column letters must stay in step with the indexes in ReportMapFromRangeData (A
                // is 0 through R is 17), so that a row written here parses back into the same
                // fields on the next run.
                Dictionary<string, object> rowDict = new Dictionary<string, object>
                {
                    {"A", reportRows[i].Date},
                    {"B", reportRows[i].NewWeb3Accs},
                    {"C", reportRows[i].NewWeb2_5Accs},
                    {"D", reportRows[i].Web3DAU},
                    {"E", reportRows[i].Web2_5DAU},
                    {"F", reportRows[i].PlayersInArena},
                    {"G", reportRows[i].PlayersInArenaRewarded},
                    {"H", reportRows[i].ArenaSessions},
                    {"I", reportRows[i].AvgPlayerArenaSessions},
                    {"J", reportRows[i].DirectLends},
                    {"K", reportRows[i].DirectTotalLends},
                    {"L", reportRows[i].DirectLendTrans},
                    {"M", reportRows[i].PublicBorrows},
                    {"N", reportRows[i].PublicLends},
                    {"O", reportRows[i].PublicTotalLends},
                    {"P", reportRows[i].PublicLendTrans},
                    {"Q", reportRows[i].CrownsSpent},
                    {"R", reportRows[i].FiatSpent},
                };

                var parsedReport = ReportServiceGoogleSheetHelper.ReportMapToRangeData(reportSheetName, rowDict, rowId);
                updateSpreadsheetValueRange.AddRange(parsedReport);
            }

            await ReportServiceGoogleSheetHelper.BatchUpdateSpreadsheet(updateSpreadsheetValueRange,
                reportSpreadsheetId, cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[AppendReportValues] Failed to append values {e}");
        }
    }

    /// <summary>
    /// Reverses AppendReportValues. Column 0 goes through DateOnly.Parse, so a data row whose first
    /// cell is not a date throws. Nothing here catches that, so it ends the whole CreateReport run,
    /// where it is logged. Columns 8, 16 and 17 are read as decimals and the rest as ints.
    /// </summary>
    private List<Web3ActivityReportServiceDto> ReportMapFromRangeData(IList<IList<object>> values)
    {
        List<Web3ActivityReportServiceDto> data = new List<Web3ActivityReportServiceDto>();
        foreach (var row in values)
        {
            Web3ActivityReportServiceDto report = new Web3ActivityReportServiceDto()
            {
                Date = DateOnly.Parse(row[0].ToString()),
                NewWeb3Accs = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 1),
                NewWeb2_5Accs = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 2),
                Web3DAU = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 3),
                Web2_5DAU = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 4),
                PlayersInArena = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 5),
                PlayersInArenaRewarded = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 6),
                ArenaSessions = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 7),
                AvgPlayerArenaSessions = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(row, 8),
                DirectLends = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 9),
                DirectTotalLends = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 10),
                DirectLendTrans = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 11),
                PublicBorrows = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 12),
                PublicLends = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 13),
                PublicTotalLends = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 14),
                PublicLendTrans = AnalyticsReportsServiceGoogleSheetHelper.GetIntFromSpreadSheet(row, 15),
                CrownsSpent = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(row, 16),
                FiatSpent = AnalyticsReportsServiceGoogleSheetHelper.GetDecimalFromSpreadSheet(row, 17),
            };
            data.Add(report);
        }

        return data;
    }

    private async Task<List<Web3ActivityReportServiceDto>> GetParsedCurrentSpreadsheetValues(CancellationToken cancellationToken = default)
    {
        List<Web3ActivityReportServiceDto> result = new();

        string rangeData = $"{reportSheetName}!A{reportRowIdStart}:R";
        var values = await ReportServiceGoogleSheetHelper.GetCurrentSpreadsheetValues(rangeData, reportSpreadsheetId, cancellationToken);

        // A null result, such as an empty sheet, gives an empty list, so CreateReport treats every
        // day since the start as missing.
        if (values != null)
        {
            result = ReportMapFromRangeData(values);
        }

        return result;
    }

    /// <summary>
    /// Builds one day's row, or returns null after logging if any query or client call throws.
    /// minDate is 00:00:00 and maxDate is the last tick of the day, both in UTC. The impression and
    /// IAP filters below compare with strict &gt; and &lt;, so rows stamped exactly at those bounds
    /// are left out.
    /// </summary>
    private async Task<Web3ActivityReportServiceDto?> CreateReportByDate(DateOnly date,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var minDate = date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
            var maxDate = date.ToDateTime(TimeOnly.MaxValue, DateTimeKind.Utc);

            Web3ActivityReportServiceDto report = new Web3ActivityReportServiceDto();
            report.Date = date;

            // A new scope per call gives each day its own read-only context, disposed when the
            // method exits.
            using var scope = ScopeFactory.CreateAsyncScope();
            var contextReadonly = scope.ServiceProvider.GetRequiredService<GameContextReadOnly>();
            
            // Accounts that fought in the arena on this date. The next query finds which of them
            // also fought before it, and the difference is accounts whose first arena battle was
            // on this date.
            var todaysAccs = await contextReadonly.ArenaBattles.Include(x => x.Arena).Where(x => x.Date == date).Select(x => x.Arena.AccountId).Distinct().ToListAsync();
            var previousDaysSamples = await contextReadonly.ArenaBattles.Include(x => x.Arena).Where(x => todaysAccs.Contains(x.Arena.AccountId) && x.Date < date).Select(x => x.Arena.AccountId).Distinct().ToListAsync();
            var newToCantinaAccs = todaysAccs.Except(previousDaysSamples).ToList();

            // Accounts that linked their first wallet within the day. Taking them out of the arena
            // newcomers gives NewWeb2_5Accs: 10 newcomers, 3 of whom linked a wallet today, give
            // 7.
            var linkedWalletsOnToday = await verkoClient.GetUsersFirstLinkWallets(minDate, maxDate);
            var registeredOnToday = newToCantinaAccs.Except(linkedWalletsOnToday);
            // Accounts with a home screen impression during the day. This list may repeat
            // accounts; the next query deduplicates it.
            var playAccounts = await contextReadonly.HomeScreenImpressions.Where(x => x.UtcDate > minDate && x.UtcDate < maxDate).Select(x => x.AccountId).ToListAsync();
            
            // Narrows the impression accounts to those with an arena battle on any date, not just
            // this one, giving the daily active set used for both DAU figures.
            playAccounts = await contextReadonly.ArenaBattles.Include(x => x.Arena).Where(x => playAccounts.Contains(x.Arena.AccountId)).Select(x => x.Arena.AccountId).Distinct().ToListAsync();
            // The client returns the active accounts that hold a wallet. Web3DAU counts these, and
            // the rest count as Web2_5DAU.
            var playersWithWallet = await verkoClient.GeAllWallets(playAccounts);
            var playersWithoutWallet = playAccounts.Except(playersWithWallet);

            // Joins battles to their arenas to group this date's battles by owning account. Count
            // is that account's battles, and HasRewarded is set if any of them paid Crown above
            // zero.
            var arenaBattlesToday = await contextReadonly.ArenaBattles
                .Join(
                    contextReadonly.AccountArenas,
                    ab => ab.ArenaId ,
                    aa => aa.Id,
                    (ab, aa) => new { ab, aa })
                .Where(x => x.ab.Date == date)
                .GroupBy(x => new { x.aa.AccountId })
                .Select(grp => new
                {
                    AccountId = grp.Key.AccountId,
                    Count = grp.Count(),
                    HasRewarded = grp.Any(x => x.ab.Crown > 0)
                })
                .ToListAsync(cancellationToken);

            report.NewWeb3Accs = linkedWalletsOnToday.Count;
            report.NewWeb2_5Accs = registeredOnToday.Count();
            report.Web2_5DAU = playersWithoutWallet.Count();
            report.Web3DAU = playersWithWallet.Count;
            report.PlayersInArena = arenaBattlesToday.Count;
            report.PlayersInArenaRewarded = arenaBattlesToday.Count(x => x.HasRewarded);
            // Guards the average against division by zero. With no arena players, ArenaSessions
            // and AvgPlayerArenaSessions keep their default values. Example: 4 players with 10
            // battles give 10 sessions and an average of 2.5.
            if (arenaBattlesToday.Count > 0)
            {
                report.ArenaSessions = arenaBattlesToday.Sum(x => x.Count);
                report.AvgPlayerArenaSessions = ((decimal)report.ArenaSessions) / arenaBattlesToday.Count;
            }

            // Lending counters for the same day window. The transaction totals below add created,
            // unlisted and withdrawn direct lendings, and the four public borrow and lending
            // counters.
            var lendingStats = await verkoClient.GetLendingStats(minDate, maxDate);

            report.DirectLends = lendingStats.Data.direct_lendings_created;
            report.DirectLendTrans = lendingStats.Data.direct_lendings_created + 
                                lendingStats.Data.direct_lendings_unlisted +
                                lendingStats.Data.direct_lendings_withdrawn;
            report.PublicBorrows = lendingStats.Data.public_borrow_started_count;
            report.PublicLends = lendingStats.Data.public_lendings_created;
            report.PublicLendTrans = lendingStats.Data.public_borrow_started_count +
                                lendingStats.Data.public_borrow_ended_count +
                                lendingStats.Data.public_lendings_created +
                                lendingStats.Data.public_lendings_withdrawn;

            // Counts every CharacterLending row currently in a lent state, with Type 1 for direct
            // and Type 0 for public. There is no date filter, so these two figures describe the
            // moment the row is built, not the reported day.
            report.DirectTotalLends = await contextReadonly.CharacterLending
                .Where(x => WelsaLor.Services.CharacterService.lendedStates.Contains((EnumLendingOfferState)x.State) && x.Type == 1)
                .CountAsync();

            report.PublicTotalLends = await contextReadonly.CharacterLending
                .Where(x => WelsaLor.Services.CharacterService.lendedStates.Contains((EnumLendingOfferState)x.State) && x.Type == 0)
                .CountAsync();
                
            // Total PurchasesAmount of crown item payments dated this day.
            report.CrownsSpent = await contextReadonly.PlayerPurchases.Where(x => x.Date == date && 
                    x.Item == "Crown" &&
                    x.OperationType == EnumOperationType.ItemPayment)
                .SumAsync(x => x.PurchasesAmount);
                
                
            // Successful transactions whose operation was created within the day, summed per
            // currency.
            var iapAmounts = await contextReadonly.IAPTransactions
                .Include(x => x.Operation)
                .Where(x => x.Operation.UtcCreated > minDate && x.Operation.UtcCreated < maxDate && x.Status == (int)EnumReceiptValidationStatus.Successful)
                .GroupBy(x => x.Currency)
                .Select(x => new { x.Key, Amount = x.Sum(y => y.CurrencyAmount) })
                .ToDictionaryAsync(x => x.Key, x => x.Amount);
                
            // Rates recorded for this exact date, only for currencies that had successful IAP
            // spending.
            var currencyRates = await contextReadonly.CurrencyRates
                .Where(x => x.RateDate == date && iapAmounts.Keys.Contains(x.Currency))
                .Select(x => new { x.Currency, x.Rate })
                .ToListAsync();
                
            // Divides each currency's total by its rate and sums the results. A currency with no
            // rate row for the date drops out of the join and adds nothing. Example: 500 at rate 5
            // and 30 at rate 1 give 130.
            report.FiatSpent = iapAmounts.Join(currencyRates, x => x.Key, x => x.Currency, (x, y) => x.Value / y.Rate)
                .Sum();
                
            return report;

        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReportByDate] Failed {e}");
        }

        return null;
    }

    /// <summary>
    /// True only while the UTC clock reads hour 0, minute 0, so CreateReport does work only if it
    /// is called within that one minute.
    /// </summary>
    private bool IsReadyForNewReport()
    {
        if (DateTime.UtcNow.Hour != 0)
        {
            return false;
        }
            
        if (DateTime.UtcNow.Minute != 0)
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
            
            // Candidate days run from the fixed start through yesterday in UTC, since today is not
            // yet complete.
            var datesOnlyToReport = CommonReportWorkersService.GetDatesOnlyToReport(startDateSpreadsheetReports, DateTime.UtcNow.Date.AddDays(-1));
            var spreadsheetCheckList = await GetParsedCurrentSpreadsheetValues(cancellationToken);
            var spreadsheetDates = spreadsheetCheckList.Select(x => x.Date);
            // Nothing is missing, so the run ends here, logged at error level, without touching
            // the sheet.
            if (!datesOnlyToReport.Except(spreadsheetDates).Any())
            {
                Logger.LogError("[CreateReport] No report to be generated");
                return;
            }

            // Only days absent from the sheet are built. A day that returns null is simply not
            // added, so it is picked up again on a later run.
            foreach (var date in datesOnlyToReport.Except(spreadsheetDates))
            {
                Logger.LogInformation($"[CreateReport] [{date}] Report will be downloaded");

                var dayReport = await CreateReportByDate(date, cancellationToken);

                if (dayReport != null)
                {
                    spreadsheetCheckList.Add(dayReport);
                }
            }

            if (spreadsheetCheckList.Count > 0)
            {
                // Rows are sorted and the whole range is cleared and rewritten, so the sheet stays
                // in date order even when an older missing day is filled in.
                spreadsheetCheckList = spreadsheetCheckList.OrderBy(x => x.Date).ToList();
                await ClearSpreadsheetReportValues(cancellationToken);
                await AppendReportValues(spreadsheetCheckList, cancellationToken);
            }

            // After a write pass, the call holds for 60 seconds, past the end of the 00:00 minute.
            // The early returns above skip this wait. Cancelling during the wait throws, and the
            // exception is caught and logged below.
            await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReport] Failed {e}");
        }
    }

}
