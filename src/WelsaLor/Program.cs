using System.Diagnostics;
using System.Threading.Channels;
using Common.Data;
using Common.Dto.Context;
using Common.SingularContext;
using Microsoft.EntityFrameworkCore;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using WelsaLor.Data;
using WelsaLor.Helpers;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var configuration = builder.Configuration;

services.AddDbContext<GameContext>(o => o.UseNpgsql(configuration.GetConnectionString("Game")));
services.AddDbContext<GameContextReadOnly>(o => o.UseNpgsql(configuration.GetConnectionString("GameReadOnly")));
services.AddDbContext<GameDataContext>(o => o.UseNpgsql(configuration.GetConnectionString("GameData")));
services.AddDbContext<AnalyticsContext>(o => o.UseNpgsql(configuration.GetConnectionString("Analytics")));
services.AddDbContext<AnalyticsNotNullContext>(o => o.UseNpgsql(configuration.GetConnectionString("Analytics")));

var redis = ConnectionMultiplexer.Connect(configuration.GetConnectionString("Redis"));
services.AddSingleton<IConnectionMultiplexer>(redis);
services.AddSingleton(RedLockFactory.Create(new List<RedLockMultiplexer> { new(redis) }));

services.AddMemoryCache();
services.AddHttpContextAccessor();
services.AddAutoMapper(typeof(SessionAutoMapper));

// API call timing: the middleware below writes one record per request, FunctionsQueueWorker
// aggregates them into FunctionsStopwatchStats.
var functionsChannel = Channel.CreateUnbounded<FunctionsDto>();
services.AddSingleton(functionsChannel.Reader);
services.AddSingleton(functionsChannel.Writer);
services.AddHostedService<FunctionsQueueWorker>();

var app = builder.Build();

// The migrations cannot create a database from nothing, so each schema is created from the model.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<GameContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<GameDataContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<AnalyticsContext>().Database.EnsureCreated();
}

app.Use(async (context, next) =>
{
    var stopwatch = Stopwatch.StartNew();
    var failed = true;
    try
    {
        await next();
        failed = context.Response.StatusCode == 208 || context.Response.StatusCode >= 400;
    }
    finally
    {
        functionsChannel.Writer.TryWrite(new FunctionsDto
        {
            PathStats = context.Request.RouteValues,
            PathString = context.Request.Path,
            ExecutionTimeMs = (decimal)stopwatch.Elapsed.TotalMilliseconds,
            UtcCreated = DateTime.UtcNow,
            IsFailed = failed
        });
    }
});

app.Run();

public partial class Program { }
