/*
 * Wraps the Google Sheets v4 API to read, clear, append and batch-write cell values. The
 * constructor builds one SheetsService from a service-account key held in configuration. Each
 * public read or write method calls a private single-attempt method, which runs the request
 * synchronously and returns a success flag instead of throwing. The public method retries that
 * attempt up to ten times with growing delays, logging a warning for each failed try and an error
 * when every try fails. ReportMapToRangeData turns a column-to-value map into single-cell ranges
 * for BatchUpdateSpreadsheet, and the static getters parse numbers from rows returned by
 * GetCurrentSpreadsheetValues.
 */
using Common.Dto.Googlesheet;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static Google.Apis.Sheets.v4.SheetsService;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource.AppendRequest;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource.GetRequest;
using VerkoSdk;

namespace Common.Services;

public class AnalyticsReportsServiceGoogleSheetHelper
{
    /// <summary>
    /// Full read-write Sheets scope attached to the credential; a read-only scope would make the
    /// Clear, Append and BatchUpdate requests fail.
    /// </summary>
    static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
    private readonly ILogger<AnalyticsReportsServiceGoogleSheetHelper> Logger;
    private const string APPLICATION_NAME = "AnalyticsReports";
    /// <summary>
    /// Maximum attempts per public call; with a delay of 2^i seconds after each failure the waits
    /// run 1, 2, 4 … 512 seconds, 1023 seconds in total when all ten attempts fail.
    /// </summary>
    private const int retriesRequestCount = 10;
    
    private IConfiguration Configuration { get; set; }
    
    /// <summary>
    /// Created once by the constructor and shared by every request method; the public setter lets
    /// callers replace the client.
    /// </summary>
    public SheetsService Service { get; set; }
    
    public AnalyticsReportsServiceGoogleSheetHelper(IConfiguration configuration, ILoggerFactory loggerFactory)
    {
        Configuration = configuration;
        Logger = loggerFactory.CreateLogger<AnalyticsReportsServiceGoogleSheetHelper>();

        // Runs after Configuration is assigned because it reads the credentials section; a bad or
        // missing key throws here, so the helper is never constructed.
        InitializeService();
    }
    
    public async Task<bool> ClearSpreadsheet(string range, string spreadsheetId, CancellationToken cancellationToken = default)
    {
        var cleared = false;

        // The loop stops at the first success; a cancelled token makes Task.Delay throw
        // OperationCanceledException out of this method rather than returning false.
        for (var i = 0; i < retriesRequestCount && !cleared; i++)
        {
            cleared = CreateClearRequest(range, spreadsheetId);
            if (!cleared)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, i)), cancellationToken);
            }
        }

        if (!cleared)
        {
            Logger.LogError("[ClearSpreadsheet] Failed to clear\n" +
                            $"SpreadsheetId - {spreadsheetId} " +
                            $"range - {range}");
        }
        
        // True only if one of the attempts succeeded.
        return cleared;
    }

    private bool CreateClearRequest(string range, string spreadsheetId)
    {
        try
        {
            var requestBody = new ClearValuesRequest();
            var request = Service.Spreadsheets.Values.Clear(requestBody, spreadsheetId, range);
            // Execute blocks the calling thread; any exception, whether an HTTP error, a quota
            // error or a network fault, becomes false so the caller's loop can retry.
            request.Execute();

            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning("[CreateClearRequest] Failed to send request\n" +
                              $"Error - {e.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// Unlike ClearSpreadsheet, returns no result, so total failure shows only in the error log,
    /// which includes the serialized rows.
    /// </summary>
    public async Task AppendToSpreadsheet(string range, ValueRange valueRange, string spreadsheetId, CancellationToken cancellationToken = default)
    {
        var appended = false;

        for (var i = 0; i < retriesRequestCount && !appended; i++)
        {
            appended = CreateAppendRequest(range, valueRange, spreadsheetId);
            if (!appended)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, i)), cancellationToken);
            }
        }

        if (!appended)
        {
            Logger.LogError($"[AppendToSpreadsheet] Failed to append\n" +
                            $"SpreadsheetId - {spreadsheetId} " +
                            $"range - {range} " +
                            $"valueRange - {JsonConvert.SerializeObject(valueRange)}");
        }
    }
    
    private bool CreateAppendRequest(string range, ValueRange valueRange, string spreadsheetId)
    {
        try
        {
            var request = Service.Spreadsheets.Values.Append(valueRange, spreadsheetId, range);
            // USER_ENTERED makes Sheets parse each value as if typed into the UI, so "=SUM(A1:A3)"
            // becomes a formula and "12" becomes a number.
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();

            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning("[CreateAppendRequest] Failed to send request\n" +
                              $"Error - {e.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// Returns the rows of the range on the first successful read, or null after ten failures, so
    /// callers must check for null before indexing.
    /// </summary>
    public async Task<IList<IList<object>>> GetCurrentSpreadsheetValues(string range, string spreadsheetId, CancellationToken cancellationToken = default)
    {
        for (var i = 0; i < retriesRequestCount; i++)
        {
            var getResult = CreateGetValuesRequest(range, spreadsheetId);
            if (!getResult.IsError)
            {
                return getResult.Data;
            }
            
            // Reached only after a failed read, because a success returns above.
            await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, i)), cancellationToken);
        }

        Logger.LogError($"[GetCurrentSpreadsheetValues] Failed to get current sheet values\n" +
                        $"SpreadsheetId - {spreadsheetId} " +
                        $"range - {range}");
        return null;
    }

    private OperationResult<IList<IList<object>>> CreateGetValuesRequest(string range, string spreadsheetId)
    {
        try
        {
            var request = Service.Spreadsheets.Values.Get(spreadsheetId, range);
            // UNFORMATTEDVALUE returns number cells as raw numbers rather than display text, and
            // FORMATTEDSTRING returns date cells as their displayed text; the static getters below
            // read the values through ToString.
            request.ValueRenderOption = ValueRenderOptionEnum.UNFORMATTEDVALUE;
            request.DateTimeRenderOption = DateTimeRenderOptionEnum.FORMATTEDSTRING;
            var response = request.Execute();

            return new OperationResult<IList<IList<object>>>
            {
                Data = response.Values,
            };
        }
        catch (Exception e)
        {
            Logger.LogWarning("[CreateGetValuesRequest] Failed to get sheet values\n" +
                              $"Error - {e.Message}");
            // Failure is signalled by IsError rather than by null Data, so a successful read whose
            // Values is null still counts as success.
            return new OperationResult<IList<IList<object>>>
            {
                IsError = true
            };
        }
    }

    /// <summary>
    /// Builds one single-cell ValueRange per map entry by treating the key as a column and
    /// appending the row. For example, sheet "Report", key "C" and rowId 5 give "Report!C5" holding
    /// that entry's value. An empty map gives an empty list.
    /// </summary>
    public List<ValueRange> ReportMapToRangeData(string sheetName, Dictionary<string, object> itemDic, int rowId)
    {
        return itemDic.Select(x => new ValueRange
        {
            Range = $"{sheetName}!{x.Key}{rowId}",
            Values = new List<IList<object>>
            {
                new List<object>
                {
                    x.Value
                }
            }
        }).ToList();
    }

    public async Task BatchUpdateSpreadsheet(List<ValueRange> valueRanges, string spreadsheetId, CancellationToken cancellationToken = default)
    {
        var updated = false;
        for (var i = 0; i < retriesRequestCount && !updated; i++)
        {
            updated = CreateBatchUpdateRequest(valueRanges, spreadsheetId);
            if (!updated)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, i)), cancellationToken);
            }
        }

        if (!updated)
        {
            Logger.LogError("[BatchUpdateSpreadsheet] Failed to update reports\n" +
                            $"SpreadsheetId - {spreadsheetId}");
        }
    }

    private bool CreateBatchUpdateRequest(List<ValueRange> valueRanges, string spreadsheetId)
    {
        try
        {
            var updateRequest = new BatchUpdateValuesRequest();
            updateRequest.Data = valueRanges;
            // Uses the same user-entered parsing as appends; all ranges go in one request, so any
            // failure retries the whole batch.
            updateRequest.ValueInputOption = "USER_ENTERED";

            var req = Service.Spreadsheets.Values.BatchUpdate(updateRequest, spreadsheetId);
            req.Execute();

            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning("[CreateBatchUpdateRequest] Failed to send request\n" +
                              $"Error - {e.Message}");
            
            return false;
        }
    }

    /// <summary>
    /// An index past the end of the row, a null cell or an empty cell yields 0. Any other text goes
    /// to int.Parse under the current culture, which throws FormatException for text such as "3.5"
    /// or "abc".
    /// </summary>
    public static int GetIntFromSpreadSheet(IList<object> spreadsheet, int index)
    {
        if (spreadsheet.ElementAtOrDefault(index) != null && !string.IsNullOrEmpty(spreadsheet[index].ToString()))
        {
            return int.Parse(spreadsheet[index].ToString());
        }
        
        return 0;
    }
    
    /// <summary>
    /// Follows the same rules as GetIntFromSpreadSheet but parses with decimal.Parse under the
    /// current culture, so the decimal separator depends on the culture the process runs under.
    /// </summary>
    public static decimal GetDecimalFromSpreadSheet(IList<object> spreadsheet, int index)
    {
        if (spreadsheet.ElementAtOrDefault(index) != null && !string.IsNullOrEmpty(spreadsheet[index].ToString()))
        {
            return decimal.Parse(spreadsheet[index].ToString());
        }
        
        return decimal.Zero;
    }

    private void InitializeService()
    {
        var credential = GetCredentialsFromFile();

        Service = new SheetsService(new BaseClientService.Initializer
        {
            HttpClientInitializer = credential,
            ApplicationName = APPLICATION_NAME,
        });
    }

    private GoogleCredential GetCredentialsFromFile()
    {
        // The section is bound to ServiceSecretKey, whose private_key holds Base64 text. That text
        // is decoded to UTF-8 before the object is re-serialized into the service-account JSON
        // that GoogleCredential.FromJson expects. A missing section leaves credentials null, so
        // the next line throws NullReferenceException.
        var credentials = Configuration.GetSection("GOOGLE_REPORT_API_SERVICE_CREDENTIALS").Get<ServiceSecretKey>();
        credentials.private_key = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(credentials.private_key));
        var jsonCredentials = JsonConvert.SerializeObject(credentials);
        
        return GoogleCredential.FromJson(jsonCredentials)
            .CreateScoped(Scopes);
    }
}
