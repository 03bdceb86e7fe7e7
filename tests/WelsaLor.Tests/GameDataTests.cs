/*
 * Integration tests of the game-data service and its repository, run against one shared program
 * fixture. Each test stores CSV tables under a game-data version through the fixture, opens a DI
 * scope bound to that version, and checks several behaviours: typed parsing, JSON export, Redis
 * event setups, feature and version gates, cache eviction by a second instance, the health
 * endpoint and startup worker states. Every CSV built by TestGameData.Csv has a header row and a
 * type row before its data rows. The database, Redis and in-memory caches outlive each test, so a
 * table changed after a read is checked for its cached value first.
 */
using System.Net;
using Common;
using Common.Abstraction.Services;
using Common.Data;
using Common.Data.Entities;
using Common.Dto.GameData;
using Common.Repositories;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace WelsaLor.Tests;

/// <summary>
/// xUnit runs the classes of the "Program" collection one at a time and hands them the same
/// ProgramFixture, so the host, database and Redis are started once for all of them.
/// </summary>
[Collection("Program")]
public class GameDataTests
{
    private readonly ProgramFixture program;

    public GameDataTests(ProgramFixture program) => this.program = program;

    // Every property of a row type is a column: CsvHelper refuses a row with a missing field.
    private const string ShopHeader = "StoreItemID,Category,PricePoolID,RewardPoolID,PurchaseLimit,Bonus,StartDate,Duration,NameID,DescriptionID,UserTypeFilter,MinUserCP,MaxUserCP,MinUserAge,MaxUserAge,EventRestrictionParam,IsEnabled,TotalSupply,IsPurchaseLimitDaily";
    /// <summary>
    /// One type per column of ShopHeader, in the same order: both lists have 19 entries, and a
    /// shorter list would misalign every later column.
    /// </summary>
    private const string ShopTypes = "string,string,string,string,int,decimal,datetime,int,string,string,string,int,int,int,int,string,bool,int,bool";
    /// <summary>
    /// Twelve columns, matched by the twelve types below and the twelve fields that Event writes.
    /// </summary>
    private const string EventHeader = "EventType,EventID,NameID,DescID,StartTime,EndTime,ComingSoonHours,MinCareerXP,IsEnabled,EventSetupID,PeriodHour,ParentEventID";
    private const string EventTypes = "string,string,string,string,datetime,datetime,int,int,bool,string,decimal,string";

    /// <summary>
    /// The three tables the health check looks for; the Shop table has a header only and no rows.
    /// HealthTables[..2] drops Localization to get an unhealthy version.
    /// </summary>
    private static readonly (string, string)[] HealthTables =
    {
        ("Announcements", TestGameData.Csv("Platform,StartTimeUTC,EndTimeUTC,Content,IsEnabled", "string,datetime,datetime,string,bool", "All,2026-01-01 00:00:00,2027-01-01 00:00:00,Hi,true")),
        ("Shop", TestGameData.Csv(ShopHeader, ShopTypes)),
        ("Localization", TestGameData.Csv("ID,EN", "string,string", "hi,Hi"))
    };

    /// <summary>
    /// A Constants table typed string,decimal, where each row is "key,value", for example "a,1.25".
    /// </summary>
    private static (string, string) Constants(params string[] rows) => ("Constants", TestGameData.Csv("Key,Value", "string,decimal", rows));

    private static (string, string) Events(params string[] rows) => ("EventCalendar", TestGameData.Csv(EventHeader, EventTypes, rows));

    /// <summary>
    /// A null end formats as an empty field, which parses to a null EndTime. EventSetupID is
    /// "setup-" + id, the same ID the Redis setups use, and ParentEventID is left empty.
    /// </summary>
    private static string Event(string id, DateTime start, DateTime? end = null, bool enabled = true, int comingSoonHours = 0) =>
        $"Live,{id},name,desc,{start:yyyy-MM-dd HH:mm:ss},{end:yyyy-MM-dd HH:mm:ss},{comingSoonHours},0,{enabled},setup-{id},0,";

    /// <summary>
    /// Resolved from the given scope, so the service works for the version that scope was opened
    /// for.
    /// </summary>
    private IGameDataService Data(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<IGameDataService>();

    /// <summary>
    /// Overwrites the Value of a table row that already exists for this version, directly in the
    /// database with ExecuteUpdateAsync. No cache is told, and if no such row exists nothing is
    /// written.
    /// </summary>
    private Task SetTable(string version, (string Key, string Csv) table) => program.InScope(sp => sp.GetRequiredService<GameDataContext>()
        .GameDatas.Where(x => x.Key == table.Key && x.Version == version).ExecuteUpdateAsync(s => s.SetProperty(x => x.Value, table.Csv)));

    /// <summary>
    /// A GameVersions row (a client build) for the game-data version; returns the build.
    /// </summary>
    private async Task<string> AddBuild(string version, string apiVersion = "1.0", bool enabled = true, bool maintenance = false)
    {
        // Two random parts keep builds added by different tests apart in the shared GameVersions
        // table.
        var build = $"0.{Random.Shared.Next()}.{Random.Shared.Next()}";
        await program.WithGame(db =>
        {
            // The maintenance message "back soon" is what the version gate returns as its single
            // message parameter.
            db.GameVersions.Add(new GameVersion { Version = build, Environment = "test", ApiVersion = apiVersion, GameDataVersion = version, LocalizationVersion = version, IsEnabled = enabled, IsOnMaintenance = maintenance, MaintenanceMessage = "back soon" });
            return db.SaveChangesAsync();
        });
        return build;
    }

    [Fact]
    public async Task TypedTablesAreParsedFromCsvAndCached()
    {
        var start = new DateTime(2026, 5, 1, 12, 0, 0);
        // "sep=;" on the first line of Weapon.Data switches that table to semicolons. The empty
        // StatValue and FuseItemCount fields and the empty shop MinUserAge become nulls, and the
        // shop's "TRUE" still parses as true.
        var version = await program.AddTables(
            ("Shop", TestGameData.Csv(ShopHeader, ShopTypes, "offer-1,Chests,price-1,reward-1,3,1.5,2026-05-01 12:00:00,7,name,desc,web3,0,100,,,,TRUE,50,true")),
            ("Weapon.Data", "sep=;\r\n" + TestGameData.Csv(
                "WeaponType;CollectionID;StarLevel;IsNFT;DamageIncrease;StatType;StatValue;FusePriceID;FuseRewardPoolID;FuseItemCount;DismantleRewardPoolID;SacrificeXPMultiplier;NameID;DescriptionID;ID;ImageName;TokenID;NFTName",
                "string;string;int;bool;decimal;string;decimal;string;string;int;string;decimal;string;string;string;string;string;string",
                "Sword;col-1;2;false;0.25;crit;;fuse-1;pool-1;;pool-2;1.5;n;d;w-1;img;;")),
            Constants("a,1.25", "b,-2"),
            ("PricePool", TestGameData.Csv("ID,Platform,PriceType,ItemID,Amount", "string,string,string,string,int", "p1,ANDROID,item,gold,10", "p1,IOS,item,gold,12", "p2,,item,gem,1")),
            Events(Event("ev-1", start)));
        using var scope = await program.GameScope(version);
        var data = Data(scope);

        var shop = Assert.Single(await data.GetShopDatas());
        Assert.Equal(("offer-1", 3, 1.5m, start, 7, null, true, 50, true),
            (shop.StoreItemID, shop.PurchaseLimit, shop.Bonus, shop.StartDate, shop.Duration, shop.MinUserAge, shop.IsEnabled, shop.TotalSupply, shop.IsPurchaseLimitDaily));
        var weapon = Assert.Single(await data.GetWeaponDatas("Sword", "col-1"));
        Assert.Equal(("w-1", 2, 0.25m, null, null, 1.5m), (weapon.ID, weapon.StarLevel, weapon.DamageIncrease, weapon.StatValue, weapon.FuseItemCount, weapon.SacrificeXPMultiplier));
        Assert.Equal(new Dictionary<string, decimal> { ["a"] = 1.25m, ["b"] = -2m }, await data.GetConstants());
        var prices = await data.GetPrices();
        // Price rows are grouped by ID with file order kept: p1 has its ANDROID row (10) and then
        // its IOS row (12), and p2 has one row although its Platform field is empty.
        Assert.Equal(new[] { 10, 12 }, prices["p1"].Select(x => x.Amount));
        Assert.Single(prices["p2"]);
        var calendarEvent = Assert.Single(await data.GetEvents());
        Assert.Equal(("ev-1", start, null, true), (calendarEvent.EventID, calendarEvent.StartTime, calendarEvent.EndTime, calendarEvent.IsEnabled));

        // Parsed tables are kept: a changed row is not read again, even from another scope.
        await SetTable(version, Constants("a,9", "b,9"));
        using var other = await program.GameScope(version);
        // Still 1.25 and not 9: the second scope gets the parsed Constants table from the cache,
        // not from the database row SetTable just changed.
        Assert.Equal(1.25m, (await Data(other).GetConstants())["a"]);
    }

    [Fact]
    public async Task GameDatasGiveEachTableAsJsonOfItsTypeRow()
    {
        // Stats is written by hand to cover the edge cases. Level " " is blank and becomes null,
        // "FALSE" becomes false, Note is typed text so "7" stays the string "7", and an empty Note
        // becomes null.
        var version = await program.AddTables(
            ("Stats", "sep=;\r\nStatID;Level;Mult;On;At;Note\nstring;int;decimal;bool;datetime;text\ns1;3;1.5;true;2026-05-01 12:00:00;\ns2; ;-1.5;FALSE;2026-05-02 00:00:00;7\n"),
            ("Shop", TestGameData.Csv("StoreItemID", "string")),
            ("Localization", TestGameData.Csv("ID,EN", "string,string", "hi,Hi")));
        using var scope = await program.GameScope(version);
        var data = Data(scope);

        // No keys: every table of the version but the localization.
        Assert.Equal(new[] { "Shop", "Stats" }, (await data.GetGameDatas()).Tables.Select(x => x.Name).Order());

        // With explicit keys the tables come back in the requested order, Localization included.
        // An unknown key still gets an entry and does not make the response an error.
        var response = await data.GetGameDatas("Stats", "Localization", "Missing");
        Assert.False(response.IsError());
        Assert.Equal(new[] { "Stats", "Localization", "Missing" }, response.Tables.Select(x => x.Name));
        // Datetimes come out as ISO strings without a zone; the raw JSON is the failure message.
        Assert.True(JToken.DeepEquals(JArray.Parse("""
            [{"StatID":"s1","Level":3,"Mult":1.5,"On":true,"At":"2026-05-01T12:00:00","Note":null},
             {"StatID":"s2","Level":null,"Mult":-1.5,"On":false,"At":"2026-05-02T00:00:00","Note":"7"}]
            """), JArray.Parse(response.Tables[0].Value)), response.Tables[0].Value);
        Assert.Equal("Hi", JArray.Parse(response.Tables[1].Value)[0]["EN"]);
        // A table that does not exist gives an empty string as its value.
        Assert.Equal("", response.Tables[2].Value);
    }

    [Fact]
    public async Task EventSetupsAreReadFromTheRedisHashOfTheVersion()
    {
        var now = DateTime.UtcNow;
        // The events cover each case. run and nohash started yesterday and never end. off is the
        // same, but its Redis setup is disabled. soon starts in 2 hours inside its 3-hour
        // coming-soon window. later starts in 2 days with no window. ended stopped yesterday.
        // disabled is switched off in the calendar.
        var version = await program.AddTables(Events(Event("run", now.AddDays(-1)), Event("off", now.AddDays(-1)),
            Event("soon", now.AddHours(2), comingSoonHours: 3), Event("later", now.AddDays(2)), Event("ended", now.AddDays(-2), now.AddDays(-1)),
            Event("nohash", now.AddDays(-1)), Event("disabled", now.AddDays(-1), enabled: false)));
        // Serializes one hash value with a setup per stat type, each StatValue being "stat-id",
        // for example "score-run".
        RedisValue Setup(string id, bool enabled, params string[] stats) => JsonConvert.SerializeObject(new RedisEventSetupValue
        {
            EventID = id, EventSetupID = "setup-" + id, IsEnabled = enabled, LastUpdated = now, StartTime = now,
            EventSetups = stats.Select(x => new EventCalendar.Setup { SetupID = "setup-" + id, StatType = x, StatValue = x + "-" + id }).ToList()
        });
        // The Redis database number comes from configuration, the same setting the service is
        // expected to read.
        var redis = program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:RedisEventSetupsInt"));
        // One hash per game-data version, with a field per event ID. nohash gets no field and off
        // gets a disabled setup.
        var hash = "EventsHashListNew_" + version;
        await redis.HashSetAsync(hash, new[] { "run", "soon", "later", "ended", "disabled" }
            .Select(x => new HashEntry(x, Setup(x, true, "reward", "score"))).Append(new HashEntry("off", Setup("off", false, "reward"))).ToArray());
        // Expiry keeps these per-version hashes from piling up in the shared Redis.
        await redis.KeyExpireAsync(hash, TimeSpan.FromMinutes(10));
        using var scope = await program.GameScope(version);
        var data = Data(scope);

        // Picks the setup of the event whose StatType matches, here "score" of run.
        Assert.Equal("score-run", (await data.GetEventSetup("run", "score"))?.StatValue);
        Assert.Null(await data.GetEventSetup("off", "reward"));
        var off = await data.GetEventSetups("off");
        // A disabled setup gives SR_EventNotRunning with no data rather than throwing.
        Assert.Equal(("SR_EventNotRunning", null), (off.ErrorCode, off.Data));
        // An event with no field in the hash gives SR_EventNotFound.
        Assert.Equal("SR_EventNotFound", (await data.GetEventSetupsData("nohash")).ErrorCode);
        var datas = await data.GetEventSetupsDatas(new List<string> { "soon", "off", "nohash", "run" });
        // The batch call keeps the requested order and silently drops off (disabled) and nohash
        // (missing).
        Assert.Equal(new[] { "soon", "run" }, datas.Data.Select(x => x.EventID));

        // Enabled calendar events that run or come soon and have an enabled setup.
        var all = await data.GetAllEventSetups();
        // Sorted because no order is promised. later is more than its zero coming-soon hours away,
        // ended has stopped, and disabled is off in the calendar, even though all three have
        // enabled setups.
        Assert.Equal(new[] { "run", "soon" }, all.Select(x => x.EventId).Order());
        // Setups keep the order they were written in the hash value.
        Assert.Equal(new[] { "reward-run", "score-run" }, all.Single(x => x.EventId == "run").EventSetups.Select(x => x.StatValue));
    }

    [Fact]
    public async Task FeatureIsEnabledOnlyWhileTheEventOfItsConstantIsEnabledAndRunning()
    {
        var now = DateTime.UtcNow;
        // Each constant's value is an event ID, so "on" maps to 101 and points at calendar event
        // "101".
        var version = await program.AddTables(
            Constants("on,101", "disabled,102", "soon,103", "ended,104"),
            Events(Event("101", now.AddDays(-1)), Event("102", now.AddDays(-1), enabled: false),
                Event("103", now.AddHours(1), comingSoonHours: 5), Event("104", now.AddDays(-2), now.AddDays(-1))));
        using var scope = await program.GameScope(version);
        var data = Data(scope);

        var enabled = new List<bool>();
        foreach (var feature in new[] { "on", "disabled", "soon", "ended", "missing" })
            enabled.Add(await data.IsFeatureEnabled(feature));
        // Only "on" passes. The coming-soon window does not count here, unlike for event setups,
        // and a feature with no constant is false instead of an error.
        Assert.Equal(new[] { true, false, false, false, false }, enabled);
    }

    [Fact]
    public async Task VersionGateRefusesDisabledMaintainedUnknownAndOtherApiBuilds()
    {
        // No tables are added: the gate reads only the GameVersions rows of builds.
        var version = "test-" + Guid.NewGuid().ToString("N");
        var repo = program.Get<GameDataRepository>();
        (bool, string, string) Gate(string build) =>
            (repo.VersionHasErrorCode(build, program.Get<IServiceScopeFactory>(), out var resp), resp.ErrorCode, resp.MessageParameters?.Single());

        // The default apiVersion "1.0" matches the running program, as this accepted build shows.
        Assert.Equal((false, null, null), Gate(await AddBuild(version)));
        Assert.Equal((true, "SR_VersionIsDisabled", null), Gate(await AddBuild(version, enabled: false)));
        // A build with no row at all is refused with the same code as a disabled one.
        Assert.Equal((true, "SR_VersionIsDisabled", null), Gate("0.0." + Random.Shared.Next()));
        Assert.Equal((true, "SR_VersionIsUnderMaintenance", "back soon"), Gate(await AddBuild(version, maintenance: true)));
        Assert.Equal((true, "SR_ApiVersionMismatch", null), Gate(await AddBuild(version, apiVersion: "0.9")));
    }

    [Fact]
    public async Task CachedEntriesAreEvictedByMessagesOfAnotherInstance()
    {
        var version = await program.AddTables(Constants("a,1"));
        var build = await AddBuild(version);
        var repo = program.Get<GameDataRepository>();
        // Each read in a scope of its own, as each request has.
        async Task<(decimal, decimal)> Read()
        {
            using var scope = await program.GameScope(version);
            var data = Data(scope);
            // Reads a as parsed into the constants dictionary and as exported in the table's JSON;
            // the two are cached separately, and the eviction below tells them apart.
            return ((await data.GetConstants())["a"], JArray.Parse((await data.GetGameDatas("Constants")).Tables[0].Value)[0]["Value"].Value<decimal>());
        }
        bool Refused() => repo.VersionHasErrorCode(build, program.Get<IServiceScopeFactory>(), out _);

        Assert.Equal((1m, 1m), await Read());
        Assert.False(Refused());
        await SetTable(version, Constants("a,2"));
        await program.WithGame(db => db.GameVersions.Where(x => x.Version == build).ExecuteUpdateAsync(s => s.SetProperty(x => x.IsEnabled, false)));
        // Both the table and the enabled flag are still served from cache, so neither change shows
        // yet.
        Assert.Equal((1m, 1m), await Read());
        Assert.False(Refused());

        // Another instance of the service: its own Redis connection and repository.
        using var otherRedis = await ConnectionMultiplexer.ConnectAsync(program.Get<IConfiguration>().GetConnectionString("Redis"));
        // A separate MemoryCache and Redis connection, so the program's caches can only hear of
        // these evictions through Redis messages.
        var other = new GameDataRepository(new MemoryCache(new MemoryCacheOptions()), otherRedis, program.Get<IConfiguration>(), NullLogger<GameDataRepository>.Instance);

        // One key: the parsed table only, its JSON stays.
        await other.RemoveFromCache(GameDataRepository.GetRedisKeyForGameData("Constants", version));
        // Eviction arrives asynchronously, so the read is retried until the parsed value is 2. The
        // JSON still says 1 because its key was not removed.
        Assert.Equal((2m, 1m), await ProgramFixture.Eventually(Read, x => x.Item1 == 2m));
        // Evicting the build's enabled flag makes the gate read the row disabled above, so the
        // build is refused once the message lands.
        await other.RemoveFromCache(GameDataRepository.GetRedisKeyForIsEnabled(build));
        Assert.True(await ProgramFixture.Eventually(() => Task.FromResult(Refused()), x => x));

        // A version: everything cached for it.
        await SetTable(version, Constants("a,3"));
        // Deleting the version evicts every entry cached for it, so both reads reach the newly
        // written 3.
        await other.DeleteRedisVersion(version);
        Assert.Equal((3m, 3m), await ProgramFixture.Eventually(Read, x => x == (3m, 3m)));
    }

    [Fact]
    public async Task HealthEndpointIsHealthyOnlyWithAnnouncementsShopAndLocalization()
    {
        // Each version gets a build, because the health check picks the game-data version from the
        // build sent in X-Version.
        var healthy = await AddBuild(await program.AddTables(HealthTables));
        var noLocalization = await AddBuild(await program.AddTables(HealthTables[..2]));
        using var client = program.CreateClient();
        async Task<(HttpStatusCode, string)> Health(string build)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "/health");
            request.Headers.Add("X-Version", build);
            using var response = await client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        Assert.Equal((HttpStatusCode.OK, "Healthy"), await Health(healthy));
        // The version without a Localization table fails the check, and the endpoint answers 503
        // with "Unhealthy".
        Assert.Equal((HttpStatusCode.ServiceUnavailable, "Unhealthy"), await Health(noLocalization));
    }

    [Fact]
    public async Task StartCreatesTheWorkerStatesOfTheConfiguredApiVersion()
    {
        // A unique API version keeps this test's worker-state rows apart from those written by
        // other starts of the program.
        var apiVersion = "api-" + Guid.NewGuid().ToString("N");
        var version = await program.AddTables(HealthTables);
        // The build ties the new API version to this game-data version, which the worker states
        // are expected to carry.
        await AddBuild(version, apiVersion);

        // A second start of the program configured for that API version, without the program's own workers.
        await using var instance = program.WithWebHostBuilder(b => b.UseSetting("API_VERSION", apiVersion).ConfigureTestServices(s =>
        {
            // Removes only the hosted services defined in the program's own assembly, so none of
            // its workers run in this second host.
            foreach (var worker in s.Where(x => x.ServiceType == typeof(IHostedService) && x.ImplementationType?.Assembly == typeof(Program).Assembly).ToList())
                s.Remove(worker);
        }));
        // Reading Services starts the second host; the worker-state rows are read only after that.
        var services = instance.Services;

        var rows = await program.WithGame(db => db.WorkerStates.Where(x => x.ApiVersion == apiVersion).ToListAsync());
        // One row per name in PROJECTS_WORKER_NAMES, compared sorted because no order is promised.
        Assert.Equal(EconomyConstants.PROJECTS_WORKER_NAMES.Order(), rows.Select(x => x.WorkerName).Order());
        // Every row carries the game-data and localization versions of the build added for this
        // API version.
        Assert.All(rows, x => Assert.Equal((version, version), (x.GameDataVersion, x.LocalizationVersion)));
        // The health check run outside a request gets a game-data service of this API version.
        Assert.Equal(HealthStatus.Healthy, (await services.GetRequiredService<HealthCheckService>().CheckHealthAsync()).Status);
    }
}
