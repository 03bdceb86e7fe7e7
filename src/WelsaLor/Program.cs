/*
 * Composes the game API host. It registers the database contexts, Redis with a RedLock factory,
 * and the game-data, store, gameplay, matchmaking, NFT and analytics services with their hosted
 * workers. Before serving, it creates each schema from the model and tries to create this API
 * version's worker states. A middleware times each request and pushes one FunctionsDto into an
 * unbounded channel that FunctionsQueueWorker reads, and /health serves the gamedata check.
 */
using System.Diagnostics;
using System.Threading.Channels;
using Common;
using Common.Abstraction.Services;
using Common.Data;
using Common.Dto.Context;
using Common.Dto.GameData.GameDataVersioning;
using Common.Repositories;
using Common.Services;
using Common.Services.HealthChecks;
using Common.Services.HostingProviderServices;
using Common.Services.IapValidator;
using Common.Services.Reports.Basics;
using Common.Services.Reports.Singular;
using Common.Services.ReportWorkers;
using Common.Services.Singular;
using Common.Singular.Workers;
using Common.SingularContext;
using Common.Workers.RabbitMQWorkers;
using Common.Workers.Reports.Basics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using VerkoSdk;
using WelsaLor.Data;
using WelsaLor.Helpers;
using WelsaLor.Services;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var configuration = builder.Configuration;

services.AddDbContext<GameContext>(o => o.UseNpgsql(configuration.GetConnectionString("Game")));
// The read-only context has its own connection string, so it can point at a different database or
// user than GameContext.
services.AddDbContext<GameContextReadOnly>(o => o.UseNpgsql(configuration.GetConnectionString("GameReadOnly")));
services.AddDbContext<GameDataContext>(o => o.UseNpgsql(configuration.GetConnectionString("GameData")));
services.AddDbContext<AnalyticsContext>(o => o.UseNpgsql(configuration.GetConnectionString("Analytics")));
// Both analytics contexts use the same Analytics connection string.
services.AddDbContext<AnalyticsNotNullContext>(o => o.UseNpgsql(configuration.GetConnectionString("Analytics")));

// Connect blocks at startup and, unless the connection string turns off abortConnect, throws when
// Redis is unreachable, so the host never starts.
var redis = ConnectionMultiplexer.Connect(configuration.GetConnectionString("Redis"));
services.AddSingleton<IConnectionMultiplexer>(redis);
// The lock factory reuses this one multiplexer instead of opening its own connections.
services.AddSingleton(RedLockFactory.Create(new List<RedLockMultiplexer> { new(redis) }));

services.AddMemoryCache();
services.AddHttpContextAccessor();
services.AddAutoMapper(typeof(SessionAutoMapper));

// The game-economy and blockchain client (stubs/VerkoSdk): one instance keeps its state.
services.AddSingleton<VerkoClient>();

// API call timing: the middleware below writes one record per request, FunctionsQueueWorker
// aggregates them into FunctionsStopwatchStats.
var functionsChannel = Channel.CreateUnbounded<FunctionsDto>();
// Reader and writer are registered separately, so the worker gets the reader while the middleware
// writes through the captured channel. Being unbounded, the channel lets TryWrite succeed without
// waiting while it is open.
services.AddSingleton(functionsChannel.Reader);
services.AddSingleton(functionsChannel.Writer);
services.AddHostedService<FunctionsQueueWorker>();

// Game data: requests read their version from the X-Version header; code outside a request
// (workers, health checks) uses this API's worker state.
services.AddSingleton<GameDataRepository>();
// The choice is made per scope. Inside an HTTP request it builds CantinaApiGameData; in scopes
// without an HttpContext, such as the startup scope below or workers, it builds
// DefaultServiceGameData with EnumWorkerName.CantinaApi as an extra constructor argument.
services.AddScoped<IGameDataService>(sp => sp.GetRequiredService<IHttpContextAccessor>().HttpContext != null
    ? ActivatorUtilities.CreateInstance<CantinaApiGameData>(sp)
    : ActivatorUtilities.CreateInstance<DefaultServiceGameData>(sp, EnumWorkerName.CantinaApi));
// Casts the scope's IGameDataService, so both service types share one object per scope; the cast
// throws if the chosen type is not a GameDataService.
services.AddScoped(sp => (GameDataService)sp.GetRequiredService<IGameDataService>());

// Store and what it needs.
services.AddScoped<StoreService>();
services.AddScoped<CurrExchangeService>();
services.AddScoped<IAPValidator>();
services.AddSingleton<SingularApiService>();
services.AddSingleton<AppStoreServiceApiProvider>();
// Both validators share the IIapValidatorService type: resolving IEnumerable<IIapValidatorService>
// yields both, while a single resolve gets the last registered one, the iOS validator.
services.AddSingleton<IIapValidatorService, AndroidIapValidatorService>();
services.AddSingleton<IIapValidatorService, IosIapValidatorService>();

// Characters, weapons, inventory, inbox, missions, live events and arena.
services.AddScoped<GameInventoryService>();
services.AddScoped<CharacterService>();
services.AddScoped<CharacterPropsService>();
services.AddScoped<WeaponService>();
services.AddScoped<InboxService>();
services.AddScoped<MissionService>();
services.AddScoped<GameEventService>();
services.AddScoped<ArenaService>();
services.AddScoped<GameSettingService>();

// Matchmaking and hosting providers (resolved by their concrete types).
services.AddSingleton<RedisConvertService>();
services.AddSingleton<MatchmakingUtilService>();
services.AddSingleton<HostingProviderLocalService>();
services.AddSingleton<HostingProviderPlayfabService>();
services.AddSingleton<HostingProviderGameyeService>();

// Weapon-NFT events and the outbound NFT feeds.
services.AddScoped<SbSenderService>();
services.AddSingleton<LorlatraRabbitMQService>();
services.AddScoped<CoreApiService>();
services.AddHostedService<RabbitMQMessageReceiver>();

// Analytics reports: Google-Sheet, attribution-network and CRT reports and their three workers.
services.AddSingleton<AnalyticsUtilService>();
services.AddSingleton<AnalyticsReportsServiceGoogleSheetHelper>();
services.AddSingleton<CommonReportService>();
services.AddSingleton<NetworkDataReportService>();
services.AddSingleton<MonetizationDailyOverviewReportService>();
services.AddSingleton<MonetizationCampaignReportService>();
services.AddSingleton<RetentionByCampaignReportService>();
services.AddSingleton<RetentionReportService>();
services.AddSingleton<PlayCountByUserAgeReportService>();
services.AddSingleton<Web3RetentionReportService>();
services.AddSingleton<Web3ActivityReportService>();
services.AddSingleton<CrtReportWorkerService>();
// Hosted services start inside app.Run, after the startup scopes below have finished.
services.AddHostedService<BasicReportsWorker>();
services.AddHostedService<SingularReportWorker>();
services.AddHostedService<CrtReportWorker>();

services.AddHealthChecks().AddCheck<GameDataHealthCheck>("gamedata");
// Besides answering /health, the registered checks are run periodically and their reports are
// handed to HealthCheckPublisher.
services.AddSingleton<IHealthCheckPublisher, HealthCheckPublisher>();

var app = builder.Build();

// The migrations cannot create a database from nothing, so each schema is created from the model.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds a schema only when the database has no tables and does nothing
    // otherwise; it applies no migrations.
    scope.ServiceProvider.GetRequiredService<GameContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<GameDataContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<AnalyticsContext>().Database.EnsureCreated();
}

// The worker states of this API version, from its current (or newest) game-data versions.
using (var scope = app.Services.CreateScope())
{
    try
    {
        // This scope has no HttpContext, so the factory above yields DefaultServiceGameData for
        // the CantinaApi worker.
        var gameDataService = scope.ServiceProvider.GetRequiredService<IGameDataService>();
        await gameDataService.CreateWorkersIfNotExists(configuration.GetValue<string>("API_VERSION"),
            gameDataService.GameDataVersion, gameDataService.LocalizationVersion);
    }
    catch (Exception e)
    {
        // A failure here is logged and startup continues, so the API runs without these worker
        // states.
        app.Logger.LogWarning($"No game version for this API version yet, no worker states created: {e.Message}");
    }
}

// WebApplication runs routing before this middleware, so RouteValues are filled. Because the
// middleware is added before MapHealthChecks, /health requests are timed as well.
app.Use(async (context, next) =>
{
    var stopwatch = Stopwatch.StartNew();
    // Starts true so that a request whose pipeline throws is still recorded as failed by the
    // finally block; the exception keeps propagating.
    var failed = true;
    try
    {
        await next();
        // Status 208 counts as failed, along with every status of 400 or more: 404 and 500 fail,
        // while 200 and 204 do not.
        failed = context.Response.StatusCode == 208 || context.Response.StatusCode >= 400;
    }
    finally
    {
        // The elapsed time is read when the record is built, after next() has returned or thrown.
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

app.MapHealthChecks("/health");

app.Run();

public partial class Program { }
