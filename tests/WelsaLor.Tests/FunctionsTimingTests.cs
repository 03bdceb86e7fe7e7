/*
 * Tests the timing pipeline: FunctionsDto records written to the program's channel are grouped
 * into five-minute windows. Each window is stored as FunctionsStopwatchStats rows, one per
 * endpoint and failure flag, holding counts and percentiles. The test writes one window's records,
 * then a later record to close that window, and polls the database until both rows exist.
 */
using System.Threading.Channels;
using Common.Dto.Context;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;

namespace WelsaLor.Tests;

[Collection("Program")]
public class FunctionsTimingTests
{
    private readonly ProgramFixture program;

    public FunctionsTimingTests(ProgramFixture program) => this.program = program;

    [Fact]
    public async Task RecordsOfOneWindowAreAggregatedPerPathAndFailureFlag()
    {
        // Resolved from the program so the records reach its consumer.
        var writer = program.Get<ChannelWriter<FunctionsDto>>();
        var path = "/timing/" + Guid.NewGuid();
        var droppedPath = "/timing/" + Guid.NewGuid();
        var now = DateTime.UtcNow;
        // A record without controller and action route values stands for an unrouted request.
        FunctionsDto Record(string p, decimal ms, bool failed, DateTime at, bool routed = true) => new()
        {
            PathStats = routed ? new RouteValueDictionary { ["controller"] = "Timing", ["action"] = "Ping" } : new RouteValueDictionary(),
            PathString = p, ExecutionTimeMs = ms, UtcCreated = at, IsFailed = failed
        };

        // Sorted, the eleven successful times run from 100 to 1000 in steps of 100, then 12000.
        // That gives a min of 100, the sixth value 600 as the median, and 12000 as both the 95th
        // percentile and the max.
        foreach (var ms in new[] { 700m, 100, 12000, 300, 200, 1000, 500, 400, 900, 600, 800 })
            await writer.WriteAsync(Record(path, ms, false, now));
        await writer.WriteAsync(Record(path, 50, true, now));
        await writer.WriteAsync(Record(droppedPath, 10, false, now, routed: false));
        // A record past the 5-minute window flushes the window.
        await writer.WriteAsync(Record(path, 1, false, now.AddMinutes(10)));

        // Waits until both rows of the first window are stored.
        var stats = await ProgramFixture.Eventually(
            () => program.WithGame(db => db.FunctionsStopwatchStats.Include(x => x.FunctionEndpoint)
                .Where(x => x.FunctionEndpoint.Path == path).ToListAsync()),
            rows => rows.Count == 2);

        var endpoint = stats.Select(x => x.FunctionEndpoint).Distinct().Single();
        // ApiVersion comes out as 1.0, although the route values carry no version.
        Assert.Equal(("Timing", "Ping", "1.0"), (endpoint.Controller, endpoint.Endpoint, endpoint.ApiVersion));
        var ok = stats.Single(x => !x.IsError);
        // Exactly one of the eleven successful calls counts as expired.
        Assert.Equal((11, 1, 100, 600, 12000, 12000), (ok.Calls, ok.ExpiredCalls, ok.Min, ok.Median50, ok.Median95, ok.Max));
        var failed = stats.Single(x => x.IsError);
        Assert.Equal((1, 50, 50), (failed.Calls, failed.Min, failed.Max));
        Assert.True(ok.Timestamp <= now && now - ok.Timestamp < TimeSpan.FromMinutes(5));
        // The unrouted record produced no endpoint row.
        Assert.False(await program.WithGame(db => db.FunctionEndpoints.AnyAsync(x => x.Path == droppedPath)));
    }
}
