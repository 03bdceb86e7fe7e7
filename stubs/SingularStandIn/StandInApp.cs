// Stand-in for the Singular ad-attribution service (its S2S event endpoint and its asynchronous
// reporting API), which is not rebuilt, and for a token price feed, which is not rebuilt either.
// A small web app on 127.0.0.1 that answers the calls the program makes with plain valid replies
// built from each request; it keeps no state, so a report id carries the report's request.

using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SingularStandIn;

public static class StandInApp
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The app with its routes. Its settings, each overridable on the command line: "Urls"
    /// (http://127.0.0.1:5090) and "TokenPrices:{token}" (the price the feed answers).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Configuration.Sources.Insert(0, new Microsoft.Extensions.Configuration.Memory.MemoryConfigurationSource
        {
            InitialData = new Dictionary<string, string>
            {
                ["Urls"] = "http://127.0.0.1:5090",
                ["TokenPrices:CROWN-000000"] = "0.0125",
                ["Logging:LogLevel:Default"] = "Warning"
            }
        });
        var app = builder.Build();

        // S2S event: needs the event name and the SDK key.
        app.MapGet("/evt", (HttpRequest request) =>
            string.IsNullOrEmpty(request.Query["n"]) || string.IsNullOrEmpty(request.Query["a"])
                ? Results.Json(new { status = "error", reason = "missing event name or sdk key" })
                : Results.Json(new { status = "ok" }));

        // A new report: its id is the request itself, so the status and download need no store.
        app.MapPost("/create_async_report", async (HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(request.Query["api_key"]))
                return Results.Json(new { status = 403, substatus = 403 }, statusCode: 403);

            var query = await JsonNode.ParseAsync(request.Body);
            if (query?["start_date"] == null || query["end_date"] == null)
                return Results.Json(new { status = 400, substatus = 400 }, statusCode: 400);

            var reportId = Convert.ToBase64String(Encoding.UTF8.GetBytes(query.ToJsonString()))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Results.Json(new { status = 0, substatus = 200, value = new { report_id = reportId } });
        });

        // A report is done as soon as it is asked for; its link holds for an hour.
        app.MapGet("/get_report_status", (HttpRequest request) =>
        {
            var reportId = request.Query["report_id"].ToString();
            if (string.IsNullOrEmpty(request.Query["api_key"]) || ReadReport(reportId) == null)
                return Results.Json(new { status = 404, substatus = 404 }, statusCode: 404);

            var now = DateTime.UtcNow;
            return Results.Json(new
            {
                status = 0,
                substatus = 200,
                value = new
                {
                    status = "DONE",
                    report_id = reportId,
                    download_url = $"{request.Scheme}://{request.Host}/download/{reportId}",
                    url_expires_in = 3600,
                    generated_url_time_in_utc = now.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    url_expired_time_in_utc = now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ")
                }
            });
        });

        // The report rows, gzip-compressed JSON: one row per day of the range and platform, with
        // the dimensions and metrics the request named.
        app.MapGet("/download/{reportId}", (string reportId) =>
        {
            var query = ReadReport(reportId);
            if (query == null)
                return Results.NotFound();

            var rows = ReportRows(query);
            var json = JsonSerializer.SerializeToUtf8Bytes(new { num_of_rows = rows.Count, results = rows });
            using var gzip = new MemoryStream();
            using (var stream = new GZipStream(gzip, CompressionLevel.Fastest))
                stream.Write(json);
            return Results.File(gzip.ToArray(), "application/octet-stream");
        });

        // Token price feed: the price its own "TokenPrices" setting names for the token, read at
        // each request; a token it does not name is not found.
        app.MapGet("/tokens/{token}", (string token, IConfiguration configuration) =>
        {
            var price = configuration.GetValue<decimal?>($"TokenPrices:{token}");
            return price == null
                ? Results.Json(new { statusCode = 404, message = "Token not found" }, statusCode: 404)
                : Results.Json(new { identifier = token, ticker = token.Split('-')[0], name = token.Split('-')[0], price });
        });

        return app;
    }

    private static JsonNode ReadReport(string reportId)
    {
        try
        {
            var base64 = reportId.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return JsonNode.Parse(Convert.FromBase64String(base64));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static List<Dictionary<string, object>> ReportRows(JsonNode query)
    {
        var dimensions = query["dimensions"]?.AsArray().Select(x => x.ToString()).ToHashSet() ?? new HashSet<string>();
        var metrics = query["metrics"]?.AsArray().Select(x => x.ToString()).ToHashSet() ?? new HashSet<string>();
        var start = DateTime.Parse(query["start_date"].ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).Date;
        var end = DateTime.Parse(query["end_date"].ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).Date;

        var rows = new List<Dictionary<string, object>>();
        for (var day = start; day <= end; day = day.AddDays(1))
        {
            foreach (var (platform, index) in new[] { ("Android", 1), ("iOS", 2) })
            {
                var code = day.ToString("yyyyMMdd");
                var values = new Dictionary<string, object>
                {
                    ["app"] = "Stand-in App",
                    ["source"] = "Facebook",
                    ["platform"] = platform,
                    ["adn_campaign_id"] = $"{code}-{index}",
                    ["adn_campaign_name"] = $"Campaign {code}",
                    ["adn_sub_campaign_id"] = $"{code}-{index}-1",
                    ["adn_sub_campaign_name"] = $"Ad set {code}",
                    ["data_connector_timestamp_utc"] = day.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["adn_cost"] = 10.5m * index,
                    ["adn_original_cost"] = 9.75m * index,
                    ["adn_impressions"] = 1000 * index,
                    ["adn_clicks"] = 40 * index,
                    ["adn_installs"] = 4 * index
                };
                var row = values.Where(x => dimensions.Contains(x.Key) || metrics.Contains(x.Key))
                    .ToDictionary(x => x.Key, x => x.Value);
                row["start_date"] = day.ToString("yyyy-MM-dd");
                row["end_date"] = day.ToString("yyyy-MM-dd");
                rows.Add(row);
            }
        }

        return rows;
    }
}
