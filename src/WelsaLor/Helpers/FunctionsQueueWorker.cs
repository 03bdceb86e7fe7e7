/*
 * Consumes function timing samples from a channel in a background loop and stores five-minute
 * aggregates of them. Each sample's path is resolved to an endpoint id. The id comes from a
 * dictionary loaded at construction for the configured API version, or else from the database,
 * where a missing endpoint is created from the controller and action route values. Samples are
 * buffered until one arrives after the current window end. The buffer is then grouped by path and
 * failure flag, summarized into counts and percentile times, saved through a fresh scope, and
 * cleared.
 */
using Common.Data.Entities.GameContext;
using Common.Dto.Context;
using WelsaLor.Data;
using WelsaLor.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace WelsaLor.Helpers
{
    public class FunctionsQueueWorker : Microsoft.Extensions.Hosting.BackgroundService
    {
        private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory scopeFactory;
        private readonly Microsoft.Extensions.Logging.ILogger<FunctionsQueueWorker> logger;
        private readonly ChannelReader<FunctionsDto> _channel;
        /// <summary>
        /// Ten seconds, i.e. 10000 ms; samples slower than this count as expired calls.
        /// </summary>
        private static readonly int TimeoutInMilliseconds = 10 * (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
        private const int SECS_TO_SPLIT_ON = 300;
        /// <summary>
        /// End of the open five-minute window; a sample created after it closes the window.
        /// </summary>
        private DateTime splitSecondDateEnd;
        /// <summary>
        /// Samples of the open window; every one has a path already present in functionEPs, so the
        /// id lookup during aggregation finds it.
        /// </summary>
        private List<FunctionsDto> currAggStopwatchData;
        /// <summary>
        /// Maps an endpoint path to its database id for ApiVersion; filled at startup and extended
        /// as new paths appear.
        /// </summary>
        private Dictionary<string, int> functionEPs;
        private readonly string ApiVersion;
        public FunctionsQueueWorker(
            Microsoft.Extensions.DependencyInjection.IServiceScopeFactory scopeFactory,
            IConfiguration configuration,
            Microsoft.Extensions.Logging.ILogger<FunctionsQueueWorker> logger,
            ChannelReader<FunctionsDto> channel)
        {
            this.scopeFactory = scopeFactory;
            this.logger = logger;
            _channel = channel;
            currAggStopwatchData = new List<FunctionsDto>();
            splitSecondDateEnd = GetTimeStamp(DateTime.UtcNow);
            ApiVersion = configuration.GetValue<string>("API_VERSION");

            using (var scope = scopeFactory.CreateScope())
            using (var gameContext = scope.ServiceProvider.GetService<GameContext>())
                functionEPs = gameContext.FunctionEndpoints.Where(x => x.ApiVersion == ApiVersion).Select(x => new { x.Path, x.Id }).ToDictionary(x => x.Path, x => x.Id);
        }
        /// <summary>
        /// Rounds down to a multiple of SECS_TO_SPLIT_ON seconds and adds one window, giving the
        /// end of the window holding dateTime: 12:03:20 becomes 12:00:00, then 12:05:00. The result
        /// is marked UTC without conversion.
        /// </summary>
        private DateTime GetTimeStamp(DateTime dateTime)
            => DateTime.SpecifyKind(new DateTime(((dateTime.Ticks / (TimeSpan.FromSeconds(1).Ticks * SECS_TO_SPLIT_ON)) * TimeSpan.FromSeconds(1).Ticks) * SECS_TO_SPLIT_ON).AddSeconds(SECS_TO_SPLIT_ON), DateTimeKind.Utc);

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await foreach (var item in _channel.ReadAllAsync(cancellationToken))
            {
                try
                {
                    // An unknown path needs non-empty route values with non-null controller and
                    // action; otherwise the sample is dropped and never reaches the buffer.
                    if (!functionEPs.ContainsKey(item.PathString))
                    {
                        if (item.PathStats.Count == 0)
                            continue;

                        if (!item.PathStats.TryGetValue("controller", out object controller) || !item.PathStats.TryGetValue("action", out object action) || controller == null || action == null)
                            continue;

                        using (var scope = scopeFactory.CreateScope())
                        using (var gameContext = scope.ServiceProvider.GetService<GameContext>())
                        {
                            // The database is checked before inserting, so an endpoint row that is
                            // stored but not yet cached is reused.
                            FunctionEndpoint functionEP = gameContext.FunctionEndpoints.Where(x => x.Path == item.PathString && x.ApiVersion == ApiVersion).FirstOrDefault();

                            if (functionEP == null)
                            {
                                functionEP = new()
                                {
                                    Path = item.PathString,
                                    Controller = controller!.ToString(),
                                    Endpoint = action!.ToString(),
                                    ApiVersion = ApiVersion
                                };
                                gameContext.FunctionEndpoints.Add(functionEP);
                                await gameContext.SaveChangesAsync();
                            }
                            functionEPs[item.PathString] = functionEP.Id;
                        }
                    }

                    // A window is closed only when a later sample arrives, so the last window
                    // stays buffered while the channel is idle.
                    if (item.UtcCreated > splitSecondDateEnd)
                    {
                        var aggList = new List<FunctionsStopwatchStats>();
                        // Each group is sorted by execution time so the percentile fields can be
                        // read by index.
                        foreach (var s in currAggStopwatchData.GroupBy(x => new { x.PathString, x.IsFailed }).Select(x => new { x.Key, Values = x.OrderBy(a => a.ExecutionTimeMs).ToArray() }))
                        {
                            var values = s.Values;
                            aggList.Add(new()
                            {
                                Calls = values.Length,
                                ExpiredCalls = values.Count(x => x.ExecutionTimeMs > TimeoutInMilliseconds),
                                FunctionEndpointId = functionEPs[s.Key.PathString],
                                IsError = s.Key.IsFailed,
                                Min = (int)values[0].ExecutionTimeMs,
                                Median50 = (int)values[values.Length / 2].ExecutionTimeMs,
                                Median95 = (int)values[(int)(values.Length * 19d / 20d)].ExecutionTimeMs,
                                Max = (int)values[values.Length - 1].ExecutionTimeMs,
                                Timestamp = splitSecondDateEnd.AddSeconds(-SECS_TO_SPLIT_ON)
                            });
                        }

                        using (var scope = scopeFactory.CreateScope())
                        using (var gameContext = scope.ServiceProvider.GetService<GameContext>())
                        {
                            await gameContext.FunctionsStopwatchStats.AddRangeAsync(aggList);
                            await gameContext.SaveChangesAsync();
                            // The buffer is cleared and the window moved only after the save
                            // succeeds. If saving throws, the buffer is kept and the current item
                            // is not added, and the next later sample saves the whole buffer
                            // again.
                            currAggStopwatchData.Clear();
                            // The new window is taken from the triggering item, so empty windows
                            // in between produce no rows.
                            splitSecondDateEnd = GetTimeStamp(item.UtcCreated);
                        }
                    }

                    // The triggering item is added after the flush and becomes the first sample of
                    // the new window.
                    currAggStopwatchData.Add(item);
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop goes on with the next sample.
                    logger.LogError($"FunctionQueueWorker exception: {ex}");
                }
            }
        }
    }
}
