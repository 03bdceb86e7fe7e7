/*
 * Runs a three-stage pipeline against the Singular reporting API, with rows in
 * SingularNetworkReportsLogs carrying each report's state between stages. CreateReport requests
 * one asynchronous report per day of the past week when the newest log for that day allows it, and
 * CreateReportByApi stores each accepted request as a QUEUED log. CheckReportsStatus polls every
 * log that is not DONE or FAILED, copying the remote status and download URL, and marks the log
 * FAILED on a missing response, an expired URL or a timeout. DownloadReports fetches each DONE log
 * not yet downloaded, decompresses and parses it, then inserts new network rows or overwrites
 * stored rows whose connector timestamp changed. Each public method opens its own DI scope,
 * resolves its context there, and logs any exception instead of rethrowing.
 */
using Common.Data;
using Common.Dto.Singular;
using Common.Dto.Singular.SingularReportResponse;
using Common.Services.Singular;
using Common.SingularContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Globalization;
using System.IO.Compression;

namespace Common.Services.Reports.Singular;

public class NetworkDataReportService
{
    /// <summary>
    /// Each method creates a scope from this factory and resolves its database context in it, so a
    /// context lives only for that call.
    /// </summary>
    private readonly IServiceScopeFactory ScopeFactory;

    private readonly ILogger<NetworkDataReportService> Logger;
    private readonly IConfiguration Configuration;

    private readonly SingularApiService SingularApiService;

    /// <summary>
    /// UTC hour before which IsReadyForNewReport refuses a date, unless that date's newest log is
    /// FAILED; with 5, runs before 05:00 UTC request only retries.
    /// </summary>
    private const int utcReportWaiterHours = 5;

    public NetworkDataReportService(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory, IConfiguration config, SingularApiService singularApiService)
    {
        Configuration = config;

        ScopeFactory = scopeFactory;
        SingularApiService = singularApiService;
        Logger = loggerFactory.CreateLogger<NetworkDataReportService>();
    }

    public async Task DownloadReports(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsContext>();

            // Logs marked FAILED are left out here, because this query needs Status == DONE.
            var reportLogsToDownloadData = await dbContext.SingularNetworkReportsLogs
                .Where(x => x.Status == SingularReportStatusEnum.DONE && x.IsDownloaded == false)
                .ToListAsync(cancellationToken);

            // New rows are collected here and added after the loop; changes to stored rows are
            // tracked by the context and go out with the same SaveChangesAsync.
            var resultToDb = new List<NetworkDataReport>();

            foreach (var reportLogToDownload in reportLogsToDownloadData)
            {
                // Marking the log FAILED drops it from this query on later runs, and CreateReport
                // treats a FAILED newest log as ready for a new request over the same range.
                if (string.IsNullOrEmpty(reportLogToDownload.DownloadUrl))
                {
                    Logger.LogError("[DownloadReports] done report contains empty download url" +
                                    $"\nReport - {reportLogToDownload.Report_Id}");

                    reportLogToDownload.Status = SingularReportStatusEnum.FAILED;

                    continue;
                }

                // Null means the download or parse failed (ParseReportFromUrl has already logged
                // it); an empty list instead counts as downloaded.
                var networkDataReportDtos = await ParseReportFromUrl(reportLogToDownload.DownloadUrl, cancellationToken);
                if (networkDataReportDtos is null)
                {
                    reportLogToDownload.Status = SingularReportStatusEnum.FAILED;
                    continue;
                }

                if (networkDataReportDtos.Count == 0)
                {
                    Logger.LogWarning($"[DownloadReports] report downloaded with 0 rows" +
                                    $"\nReport - {reportLogToDownload.Report_Id}");
                    reportLogToDownload.IsDownloaded = true;
                    continue;
                }

                foreach (var networkDataReportDto in networkDataReportDtos)
                {
                    var dbModel = ConvertReportDtoToDbModel(networkDataReportDto);
                    // Finds a stored row with the same date, app, source, campaign id and name,
                    // platform and sub-campaign id and name; one query is sent per parsed row.
                    var dbReport = await dbContext.NetworkDataReports.Where(x => dbModel.Date == x.Date
                                                    && dbModel.App == x.App
                                                    && dbModel.Source == x.Source
                                                    && dbModel.Adn_campaign_id == x.Adn_campaign_id
                                                    && dbModel.Adn_campaign_name == x.Adn_campaign_name
                                                    && dbModel.Platform == x.Platform
                                                    && dbModel.Adn_sub_campaign_id == x.Adn_sub_campaign_id
                                                    && dbModel.Adn_sub_campaign_name == x.Adn_sub_campaign_name)
                                                    .FirstOrDefaultAsync(cancellationToken);

                    if (dbReport is null)
                    {
                        dbModel.Report_Id = reportLogToDownload.Report_Id;
                        resultToDb.Add(dbModel);
                        continue;
                    }

                    // Only a differing connector timestamp updates the stored row, so downloading
                    // the same data again changes nothing. Example: stored 10:00Z, incoming
                    // 12:00Z, so the metrics and Report_Id are overwritten.
                    var utcTimestamp = DateTime.Parse(networkDataReportDto.data_connector_timestamp_utc).ToUniversalTime();
                    if (dbReport.Data_connector_timestamp_utc != utcTimestamp)
                    {
                        dbReport.Data_connector_timestamp_utc = utcTimestamp;
                        dbReport.Report_Id = reportLogToDownload.Report_Id;
                        dbReport.Adn_cost = networkDataReportDto.adn_cost;
                        dbReport.Adn_original_cost = networkDataReportDto.adn_original_cost;
                        dbReport.Adn_impressions = networkDataReportDto.adn_impressions;
                        dbReport.Adn_clicks = networkDataReportDto.adn_clicks;
                        dbReport.Adn_installs = networkDataReportDto.adn_installs;
                    }
                }

                // If an exception is thrown before the save below, none of this run's changes are
                // stored and these logs are picked up again on the next run.
                reportLogToDownload.IsDownloaded = true;
            }

            // A single save commits the inserts, the updated rows and every log's Status and
            // IsDownloaded change together.
            await dbContext.AddRangeAsync(resultToDb, cancellationToken);
            await dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[DownloadReports] {e}");
        }
    }

    public async Task CheckReportsStatus(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsContext>();

            // Every non-final status, such as QUEUED, is polled again.
            var unfinishedReports = await dbContext.SingularNetworkReportsLogs
                .Where(x => x.Status != SingularReportStatusEnum.DONE && x.Status != SingularReportStatusEnum.FAILED)
                .ToListAsync(cancellationToken);

            foreach (var reportToCheck in unfinishedReports)
            {
                var report = await SingularApiService.GetReportStatus(reportToCheck.Report_Id, cancellationToken);
                if (IsReportStatusCheckFailed(reportToCheck, report))
                {
                    reportToCheck.Status = SingularReportStatusEnum.FAILED;
                    continue;
                }

                // The null check in IsReportStatusCheckFailed makes report non-null here. The
                // download URL is copied only on the change to DONE.
                if (reportToCheck.Status != report!.value.status)
                {
                    reportToCheck.Status = report.value.status;

                    if (reportToCheck.Status == SingularReportStatusEnum.DONE)
                    {
                        reportToCheck.DownloadUrl = report.value.download_url;
                    }
                }
            }
            await dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError($"[CheckReportsStatus] {e}");
        }
    }

    public async Task CreateReport(CancellationToken cancellationToken = default)
    {
        try
        {
            // Window runs from seven days ago to yesterday, inclusive. Example: on the 10th, start
            // is the 3rd and end the 9th, giving 1 + 6 = 7 dates.
            var startDateToReport = DateTime.UtcNow.Date.AddDays(-7);
            var endDateToReport = DateTime.UtcNow.Date.AddDays(-1);
            var range = Enumerable.Range(0, 1 + endDateToReport.Subtract(startDateToReport).Days);
            var datesToReport = range.Select(offset => startDateToReport.AddDays(offset)).ToList();

            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsNotNullContext>();

            var reports = await dbContext.SingularNetworkReportsLogs
                .Where(x => datesToReport.Contains(x.StartDateUtc))
                .ToListAsync(cancellationToken);

            // Keeps only the newest log per start date by CreatedUtc. Retries keep the failed
            // log's StartDateUtc, so they land in the same group.
            var lastCreatedReportsByStartDate = reports
                .GroupBy(x => x.StartDateUtc)
                .ToDictionary(x => x.Key,
                    y => y.OrderByDescending(x => x.CreatedUtc).First());

            foreach (var dateToReport in datesToReport)
            {
                // A date with no log leaves lastCreatedReport null, which IsReadyForNewReport
                // handles.
                lastCreatedReportsByStartDate.TryGetValue(dateToReport, out var lastCreatedReport);
                if (!IsReadyForNewReport(lastCreatedReport))
                    continue;

                Logger.LogInformation($"[CreateReport] [{dateToReport}] Report will be downloaded");

                var defaultNetworkReportQueryParams = Configuration.GetSection("Reports:NetworkData:DefaultReportQueryParams").Get<ReportQueryParamsConfiguration>();
                var reportParams = new ReportQueryParams
                {
                    format = defaultNetworkReportQueryParams.Format,
                    country_code_format = defaultNetworkReportQueryParams.CountryCodeFormat,
                    time_breakdown = defaultNetworkReportQueryParams.TimeBreakdown,
                    metrics = defaultNetworkReportQueryParams.Metrics,
                    dimensions = defaultNetworkReportQueryParams.Dimensions
                };

                // A retry reuses the failed log's exact range. Otherwise the range is the whole
                // day, from 00:00:00 to 23:59:59.9999999.
                if (lastCreatedReport?.Status == SingularReportStatusEnum.FAILED)
                {
                    reportParams.start_date = lastCreatedReport.StartDateUtc;
                    reportParams.end_date = lastCreatedReport.EndDateUtc;
                }
                else
                {
                    reportParams.start_date = dateToReport;
                    reportParams.end_date = dateToReport.AddDays(1).AddTicks(-1);
                }

                await CreateReportByApi(reportParams, cancellationToken);

                // Waits 60 seconds between requests. Cancelling the token during the wait throws,
                // and the catch below logs it.
                await Task.Delay(TimeSpan.FromSeconds(60), cancellationToken);
            }
        }
        catch (Exception e)
        {
            Logger.LogError($"[CreateReport] {e}");
        }
    }

    private async Task CreateReportByApi(ReportQueryParams reportQueryParameters, CancellationToken cancellationToken = default)
    {
        try
        {
            var reportId = await SingularApiService.CreateAsyncReport(reportQueryParameters, cancellationToken);
            // Without an id no log is stored, so the date stays ready and is requested again on a
            // later run.
            if (string.IsNullOrEmpty(reportId))
                return;

            var reportLogDbModel = new SingularNetworkReportLogs
            {
                Report_Id = reportId,
                Status = SingularReportStatusEnum.QUEUED,
                StartDateUtc = reportQueryParameters.start_date,
                EndDateUtc = reportQueryParameters.end_date,
                CreatedUtc = DateTime.UtcNow,
                IsDownloaded = false
            };

            // The log is saved right away in its own scope, so the next CheckReportsStatus sees
            // it.
            await using var serviceScope = ScopeFactory.CreateAsyncScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AnalyticsContext>();

            await dbContext.SingularNetworkReportsLogs.AddAsync(reportLogDbModel, cancellationToken);
            await dbContext.SaveChangesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError("[CreateReportByApi] Failed to create report" +
                            $"\nError - {e.Message}");
        }
    }

    private async Task<List<NetworkDataReportDto>?> ParseReportFromUrl(string url, CancellationToken cancellationToken = default)
    {
        try
        {
            // The body is read as gzip-compressed JSON, decompressed, read fully into a string and
            // deserialized; its results list is returned.
            using var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(url, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                await using var responseContent = await response.Content.ReadAsStreamAsync(cancellationToken);
                await using var gzipStream = new GZipStream(responseContent, CompressionMode.Decompress);
                using var reader = new StreamReader(gzipStream);
                var data = JsonConvert.DeserializeObject<DownloadNetworkDataReportResponse>(reader.ReadToEnd());
                // A null deserialization result throws here, and the catch turns that into a null
                // return, as it does for a failed request.
                return data!.results;
            }

            // Any non-success status goes to the catch, so the caller receives null rather than an
            // exception.
            throw new Exception($"Failed to download data. Status code: {response.StatusCode}");
        }
        catch (Exception e)
        {
            Logger.LogError($"[ParseReportFromUrl] {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Dates are parsed with the current culture and converted to UTC. Date takes the UTC calendar
    /// day of start_date; a start_date without an offset is read as UTC, so it keeps its day.
    /// </summary>
    private NetworkDataReport ConvertReportDtoToDbModel(NetworkDataReportDto dto) => new()
    {
        App = dto.app,
        Source = dto.source,
        Adn_campaign_id = dto.adn_campaign_id,
        Adn_campaign_name = dto.adn_campaign_name,
        Data_connector_timestamp_utc = DateTime.Parse(dto.data_connector_timestamp_utc).ToUniversalTime(),
        Platform = dto.platform,
        Adn_sub_campaign_id = dto.adn_sub_campaign_id,
        Adn_sub_campaign_name = dto.adn_sub_campaign_name,
        Date = DateOnly.FromDateTime(DateTime.Parse(dto.start_date, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)),
        Adn_cost = dto.adn_cost,
        Adn_original_cost = dto.adn_original_cost,
        Adn_impressions = dto.adn_impressions,
        Adn_clicks = dto.adn_clicks,
        Adn_installs = dto.adn_installs
    };

    /// <summary>
    /// DONE and FAILED are the terminal states; any other status means the report is still pending.
    /// </summary>
    private bool IsReportCreationFinalStatus(SingularReportStatusEnum reportStatus)
        => reportStatus is SingularReportStatusEnum.FAILED or SingularReportStatusEnum.DONE;

    /// <summary>
    /// Returns true in three cases: no response, an expiry time already passed, or a non-final
    /// status held longer than CreationTimeout seconds since CreatedUtc. Example: timeout 3600 and
    /// a log created two hours ago, still QUEUED, so it is failed.
    /// </summary>
    private bool IsReportStatusCheckFailed(SingularNetworkReportLogs reportToCheck, GetSingularReportStatusResponse? statusResponse)
    {
        if (statusResponse is null)
            return true;

        if (!string.IsNullOrEmpty(statusResponse.value.url_expired_time_in_utc))
        {
            if (DateTime.UtcNow > DateTime.Parse(statusResponse.value.url_expired_time_in_utc).ToUniversalTime())
                return true;
        }

        // GetValue<int> yields 0 when the key is absent, and then any pending report older than
        // zero seconds counts as timed out.
        var creationTimeout = TimeSpan.FromSeconds(
            Configuration.GetValue<int>("Reports:NetworkData:CreationTimeout"));
        if (!IsReportCreationFinalStatus(statusResponse.value.status))
        {
            if (DateTime.UtcNow.Subtract(reportToCheck.CreatedUtc) > creationTimeout)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rules: no log means ready from 05:00 UTC; a FAILED log means ready at any hour; any other
    /// status means ready only when it was created on an earlier UTC day and the hour is 5 or
    /// later. Example: created yesterday at 06:00 and now 04:30, so not ready; at 05:00 it is
    /// ready.
    /// </summary>
    private bool IsReadyForNewReport(SingularNetworkReportLogs? lastCreatedReport)
    {
        if (lastCreatedReport is not null)
        {
            if (lastCreatedReport.Status != SingularReportStatusEnum.FAILED)
            {
                // Compares calendar days only, so a log created at 23:59 yesterday already gives
                // 1.
                var daysDifference = DateTime.UtcNow.Date.Subtract(lastCreatedReport.CreatedUtc.Date).Days;
                if (daysDifference == 0)
                    return false;

                if (DateTime.UtcNow.Hour < utcReportWaiterHours)
                    return false;
            }
        }
        else
        {
            if (DateTime.UtcNow.Hour < utcReportWaiterHours)
                return false;
        }

        return true;
    }
}
