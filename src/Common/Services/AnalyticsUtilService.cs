/*
 * Runs PostgreSQL ANALYZE on one of two fixed analytics tables. Each call opens its own DI scope
 * to get a fresh AnalyticsContext, so this singleton never holds a scoped context between calls.
 */
using Common.SingularContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Services;

/// <summary>
/// Refreshes PostgreSQL planner statistics of the analytics tables before the heavy report queries.
/// </summary>
public class AnalyticsUtilService
{
    private readonly IServiceScopeFactory ScopeFactory;

    public AnalyticsUtilService(IServiceScopeFactory scopeFactory)
    {
        ScopeFactory = scopeFactory;
    }

    public Task AnalyzeSingularTable() => Analyze("\"SingularEvents\"");

    public Task AnalyzeGameEventsTable() => Analyze("\"GameEvents\"");

    private async Task Analyze(string table)
    {
        using var scope = ScopeFactory.CreateScope();
        var analyticsContext = scope.ServiceProvider.GetRequiredService<AnalyticsContext>();
        // The double quotes in the table names keep PostgreSQL from folding them to lower case.
        await analyticsContext.Database.ExecuteSqlRawAsync("ANALYZE " + table);
    }
}
