/*
 * Calls Singular's reporting API to create asynchronous reports and read their status, and its
 * server-to-server API to record revenue events. Domains and keys are read once from
 * configuration, and each method first checks the domain and key it needs, logging and giving up
 * if either is empty. Requests accept any HTTP status, so a non-200 reply is turned into an
 * exception by hand; every exception is caught and logged, so the report methods return null and
 * the event method simply returns. CreateAsyncReport returns a report_id, the same kind of id
 * GetReportStatus takes.
 */
using Common.Dto.Singular;
using SingularReportResponse = Common.Dto.Singular.SingularReportResponse;
using Flurl.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

namespace Common.Services.Singular;
public class SingularApiService
{
    private readonly ILogger<SingularApiService> logger;

    /// <summary>
    /// The S2S domain serves RequestRevenueEvent and the reports domain serves both report methods;
    /// each is a base URL to which a path segment is appended.
    /// </summary>
    private readonly string s2sApiDomain;
    private readonly string reportsApiDomain;
    
    /// <summary>
    /// The SDK key goes out as the a query parameter of revenue events, the reporting key as
    /// api_key of report calls.
    /// </summary>
    private readonly string sdkKey;
    private readonly string reportingApiKey;

    public SingularApiService(IConfiguration configuration, ILoggerFactory loggerFactory)
    {
        this.logger = loggerFactory.CreateLogger<SingularApiService>();

        this.s2sApiDomain = configuration.GetValue<string>("Singular:ApiDomains:S2S");
        this.reportsApiDomain = configuration.GetValue<string>("Singular:ApiDomains:Reports");
        this.sdkKey = configuration.GetValue<string>("Singular:Keys:Sdk");
        this.reportingApiKey = configuration.GetValue<string>("Singular:Keys:Reporting");
    }

    /// <summary>
    /// Returns null when configuration is missing, the status is not 200, the body lacks a
    /// report_id, or any exception occurs, cancellation included; a FAILED report is logged yet
    /// still returned so the caller can see it.
    /// </summary>
    public async Task<SingularReportResponse.GetSingularReportStatusResponse?> GetReportStatus(string reportId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (string.IsNullOrEmpty(this.reportsApiDomain))
            {
                this.logger.LogError("[GetReportStatus] reportsApiDomain is empty");
                return null;
            }

            if (string.IsNullOrEmpty(this.reportingApiKey))
            {
                this.logger.LogError("[GetReportStatus] reportingApiKey is empty");
                return null;
            }

            // AllowAnyHttpStatus keeps Flurl from throwing on error statuses, leaving the 200
            // check below to decide; the GET goes to get_report_status with api_key and report_id
            // as query parameters.
            var response = await this.reportsApiDomain
                .AllowAnyHttpStatus()
                .AppendPathSegment("get_report_status")
                .SetQueryParam("api_key", this.reportingApiKey)
                .SetQueryParam("report_id", reportId)
                .GetAsync(cancellationToken);

            if (response.StatusCode == 200)
            {
                string responseString = await response.GetStringAsync();

                var statusResponse = JsonConvert.DeserializeObject<SingularReportResponse.GetSingularReportStatusResponse>(responseString);
                // A 200 reply without a report_id counts as a failure and falls into the catch.
                if (string.IsNullOrEmpty(statusResponse?.value?.report_id))
                {
                    throw new Exception("Failed to get report status" + "\nResponse - " + responseString);
                }

                if (statusResponse?.value?.status == SingularReportStatusEnum.FAILED)
                {
                    this.logger.LogError("Report creation failed on api side" + "\nResponse - " + responseString);
                }

                return statusResponse;
            }
            else
            {
                throw new Exception($"Request failed{"\nStatusCode - "}{response.StatusCode}");
            }
        }
        catch (Exception e)
        {
            // Only the exception message is logged here, whereas CreateAsyncReport logs the full
            // exception.
            this.logger.LogError($"[GetReportStatus] {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Posts the query parameters as a JSON body to create_async_report and returns the new
    /// report's id, or null under the same conditions as GetReportStatus: missing configuration, a
    /// non-200 status, no report_id in the reply, or any exception.
    /// </summary>
    public async Task<string> CreateAsyncReport(ReportQueryParams payloads, CancellationToken cancellationToken = default)
    {
        try
        {
            if (string.IsNullOrEmpty(this.reportsApiDomain))
            {
                this.logger.LogError("[CreateAsyncReport] reportsApiDomain is empty");
                return null;
            }

            if (string.IsNullOrEmpty(this.reportingApiKey))
            {
                this.logger.LogError("[CreateAsyncReport] reportingApiKey is empty");
                return null;
            }

            var response = await this.reportsApiDomain
                .AllowAnyHttpStatus()
                .AppendPathSegment("create_async_report")
                .SetQueryParam("api_key", this.reportingApiKey).PostJsonAsync(payloads, cancellationToken);
            if (response.StatusCode == 200)
            {
                string responseString = await response.GetStringAsync();

                var report = JsonConvert.DeserializeObject<SingularReportResponse.CreateSingularReportResponse>(responseString);
                if (string.IsNullOrEmpty(report?.value?.report_id))
                {
                    throw new Exception("Failed to create report" + "\nResponse - " + responseString);
                }

                return report.value.report_id;
            }
            else
            {
                throw new Exception($"Request failed{"\nStatusCode - "}{response.StatusCode}");
            }
        }
        catch (Exception e)
        {
            this.logger.LogError($"[CreateAsyncReport] {e}");
            return null;
        }
    }

    /// <summary>
    /// Records one revenue event as a GET to the evt path, carrying the event, revenue and key
    /// fields as query parameters plus device identifiers chosen by platform; it returns nothing
    /// and only logs failures.
    /// </summary>
    public async Task RequestRevenueEvent(
        EventNotificationParameters eventNotificationParameters,
        OptionalEventParameters optionalEventParameters,
        RevenueEventParameters revenueEventParameters,
        EnumPlatform enumPlatform)
    {
        try
        {
            if (string.IsNullOrEmpty(this.s2sApiDomain))
            {
                this.logger.LogError("[RequestRevenueEvent] s2sApiDomain is empty");
                return;
            }

            if (string.IsNullOrEmpty(this.sdkKey))
            {
                this.logger.LogError("[RequestRevenueEvent] sdkKey is empty");
                return;
            }

            var request = this.s2sApiDomain
                .AllowAnyHttpStatus()
                .AppendPathSegment("evt")
                .SetQueryParam("n", eventNotificationParameters.n)
                .SetQueryParam("a", this.sdkKey)
                .SetQueryParam("p", eventNotificationParameters.p)
                .SetQueryParam("i", eventNotificationParameters.i)
                .SetQueryParam("ip", eventNotificationParameters.ip)
                .SetQueryParam("ve", eventNotificationParameters.ve)
                .SetQueryParam("umilisec", optionalEventParameters.umilisec)
                .SetQueryParam("amt", revenueEventParameters.amt)
                .SetQueryParam("cur", revenueEventParameters.cur)
                .SetQueryParam("is_revenue_event", revenueEventParameters.is_revenue_event)
                .SetQueryParam("purchase_receipt", revenueEventParameters.purchase_receipt)
                .SetQueryParam("purchase_product_id", revenueEventParameters.purchase_product_id)
                .SetQueryParam("purchase_transaction_id", revenueEventParameters.purchase_transaction_id);

            // On iOS the advertising identifier is sent upper-cased only when it is non-empty and
            // differs from the text of Guid.Empty, while idfv and the numeric ATT status are
            // always added; a null idfv throws here and ends in the catch.
            if (enumPlatform == EnumPlatform.IOs)
            {
                if (!string.IsNullOrEmpty(eventNotificationParameters.idfa)
                    && eventNotificationParameters.idfa != Guid.Empty.ToString())
                {
                    request = request.SetQueryParam("idfa", eventNotificationParameters.idfa.ToUpper());
                }
                request = request
                    .SetQueryParam("idfv", eventNotificationParameters.idfv.ToUpper())
                    .SetQueryParam("att_authorization_status", (int)eventNotificationParameters.att_authorization_status);
            }
            else if (enumPlatform == EnumPlatform.Android)
            {
                // On Android the same rule applies to aifa, lower-cased instead, and andi plus the
                // receipt signature are always added.
                if (!string.IsNullOrEmpty(eventNotificationParameters.aifa)
                    && eventNotificationParameters.aifa != Guid.Empty.ToString())
                {
                    request = request.SetQueryParam("aifa", eventNotificationParameters.aifa.ToLower());
                }
                request = request
                    .SetQueryParam("andi", eventNotificationParameters.andi.ToLower())
                    .SetQueryParam("receipt_signature", revenueEventParameters.receipt_signature);
            }
            else
            {
                // Any other platform throws before a request is sent, so only the log records it.
                throw new Exception($"Unsupported platform {"\n"}{enumPlatform}");
            }

            // No cancellation token is passed, so this call runs until the HTTP client's own
            // timeout.
            var response = await request
                .GetAsync();
            
            if (response.StatusCode == 200)
            {
                var singularApiResponse = JsonConvert.DeserializeObject<SingularApiResponse>(
                    await response.GetStringAsync());
                // An error body in a 200 reply is logged with both parameter sets, led by the
                // reason when one is given.
                if (singularApiResponse.IsError())
                {
                    string dataNotSended = !string.IsNullOrEmpty(singularApiResponse.reason)
                        ? $"{singularApiResponse.reason}" +
                          $"\nEventNotificationParameters - {JsonConvert.SerializeObject(eventNotificationParameters)}, RevenueEventParameters - {JsonConvert.SerializeObject(revenueEventParameters)}"
                        : $"Failed to send revenue event" +
                          $"\nEventNotificationParameters - {JsonConvert.SerializeObject(eventNotificationParameters)}, RevenueEventParameters - {JsonConvert.SerializeObject(revenueEventParameters)}";

                    this.logger.LogError($"[RequestRevenueEvent] {dataNotSended}");
                }

                // This line runs even after the error above; GetLeftPart(UriPartial.Path) drops
                // the query string, so keys and identifiers stay out of the info log.
                this.logger.LogInformation($"[RequestRevenueEvent] sended" +
                                           $"{"\nUrl - "}{response?.ResponseMessage?.RequestMessage?.RequestUri?.GetLeftPart(UriPartial.Path)}");
            }
            else
            {
                throw new Exception($"Request failed{"\nStatusCode - "}{response.StatusCode}");
            }
        }
        catch (Exception e)
        {
            this.logger.LogError("[RequestRevenueEvent] " + e.Message);
        }
    } 
}
