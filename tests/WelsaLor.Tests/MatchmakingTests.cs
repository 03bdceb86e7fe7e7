using Common;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.Matchmaker;
using Common.Dto.Player;
using Common.Dto.Utils;
using Common.Services;
using Common.Services.HostingProviderServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using WelsaLor.Services;

namespace WelsaLor.Tests;

[Collection("Program")]
public class MatchmakingTests
{
    private readonly ProgramFixture program;
    private readonly MatchmakingUtilService mm;

    public MatchmakingTests(ProgramFixture program)
    {
        this.program = program;
        mm = program.Get<MatchmakingUtilService>();
    }

    // Shared seeding: Redis databases of the program, unique regions, tickets, pings and rooms.
    private IDatabase Redis(string key) =>
        program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:" + key));

    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    private static RegionPingResult Ping(string region, int ms, bool ok = true) =>
        new() { Succeeded = ok, Ping90Ms = ms, BeaconSession = new HostedPhotonSession { PhotonRegion = region } };

    private static CreateMatchTicketDto TicketDto(List<RegionPingResult> pings, GeoIpDto geo = null) => new()
    {
        AccountId = Unique("acc-"), EventId = "ev", GameVersion = "gv", Ip = "127.0.0.1", PlayerMmr = 1000,
        PlayerPower = 50, PlayerMatchesPlayed = 3, RegionPingMap = pings, GeoIpInfo = geo
    };

    private static MatchmakerTicketRedisModel Ticket(string account, int mmr = 1000, decimal power = 150, int played = 25,
        MatchmakerTicketStateEnum state = MatchmakerTicketStateEnum.Matched, string session = "room", bool expired = false) => new()
    {
        Id = Unique("t-"), AccountId = account, PhotonAppId = "app", GameVersion = "v1", EventId = "ev", PlayerMmr = mmr,
        PlayerPower = power, PlayerMatchesPlayed = played, State = state, Expired = expired, CreatedUtc = DateTime.UtcNow,
        Session = new HostedPhotonSession(session, "eu", "Amsterdam", EnumHostingProvider.Gameye)
    };

    private static PhotonGameRoom Room(string appId = "app", string name = "room", EnumHostingProvider provider = EnumHostingProvider.Gameye,
        EnumServerState state = EnumServerState.WaitingForPlayers, string hostRegion = "Amsterdam", string gmBuild = "gm1",
        DateTime? created = null) => new()
    {
        PhotonAppId = appId, PhotonVersion = "v1", PhotonRegion = "eu", Name = name, HostRegion = hostRegion, EventId = "ev",
        ServerState = state, HostingProvider = provider, GmBuild = gmBuild, PfBuild = "pf1", IsOpen = true, IsVisible = true,
        PlayerCount = 2, MaxPlayerCount = 6, CreatedUtc = created ?? new DateTime(2024, 3, 7, 14, 5, 9, 500),
        LobbyExpireTimeUtc = DateTime.UtcNow.AddMinutes(1)
    };

    [Fact]
    public async Task TicketsAreCreatedByRegionAndReadSavedAndRemovedInRedis()
    {
        string slow = Unique("slow-"), fast = Unique("fast-"), failed = Unique("failed-");
        // The best successful ping under MinPingThreshold (100) wins; a failed ping never counts.
        var byPing = await mm.CreateMatchmakingTicket(TicketDto(new() { Ping(slow, 80), Ping(fast, 40), Ping(failed, 5, ok: false) }), "app");
        Assert.StartsWith($"MatchmakerTickets:{fast}:1.0:", byPing.Id);
        Assert.Equal((fast, MatchmakerTicketStateEnum.Waiting, "1.0"), (byPing.Session.PhotonRegion, byPing.State, byPing.ApiVersion));
        Assert.True(mm.IsTicketIdInAvailablePhotonRegion(byPing.Id, new() { fast }));
        Assert.False(mm.IsTicketIdInAvailablePhotonRegion(byPing.Id, new() { slow }));

        // No ping under the threshold: the region comes from the geo-IP continent; without it, no ticket.
        var byGeo = await mm.CreateMatchmakingTicket(TicketDto(new() { Ping(slow, 100), Ping(fast, 300) }, new GeoIpDto { ContinentCode = "OC" }), "app");
        Assert.Equal("asia", byGeo.Session.PhotonRegion);
        Assert.Null(await mm.CreateMatchmakingTicket(TicketDto(new() { Ping(slow, 100) }), "app"));

        var stored = await mm.GetTicketByKey(byPing.Id);
        Assert.Equal((byPing.AccountId, byPing.PlayerMmr, fast), (stored.AccountId, stored.PlayerMmr, stored.Session.PhotonRegion));
        Assert.Equal(new[] { byPing.Id }, (await mm.GetTicketsByRegions(new() { fast, slow })).Select(x => x.Id));
        Assert.Contains(byGeo.Id, (await mm.GetAllTickets()).Select(x => x.Id));

        stored.PlayerMmr = 1234;
        var before = stored.UpdatedUtc;
        Assert.True(await mm.SaveTicketToRedis(stored));
        var both = await mm.GetTicketsByKeys(new() { byPing.Id, byGeo.Id, "MatchmakerTickets:none:1.0:none" });
        Assert.Equal(2, both.Count);
        Assert.True(both[0].PlayerMmr == 1234 && both[0].UpdatedUtc > before);

        await mm.RemoveTicketsFromRedis(new() { byPing.Id, byGeo.Id });
        Assert.Null(await mm.GetTicketByKey(byPing.Id));
        Assert.Empty(await mm.GetTicketsByKeys(new() { byPing.Id, byGeo.Id }));
    }

    [Fact]
    public async Task TicketStateQueueAppliesRequestedStatesUntilFinalAndLogsEachChange()
    {
        var ticket = await mm.CreateMatchmakingTicket(TicketDto(new() { Ping(Unique("q-"), 20) }), "app");
        var tickets = new List<MatchmakerTicketRedisModel> { ticket };
        var db = Redis("RedisTicketsDatabaseInt");

        async Task Apply(MatchmakerTicketStateEnum state)
        {
            Assert.Null((await mm.RequestTicketStateUpdateQueue(ticket.Id, state)).ErrorCode);
            var ttl = await db.KeyTimeToLiveAsync($"MatchmakerTicketStateChange:{state}:{ticket.Id}");
            Assert.InRange(ttl.Value.TotalSeconds, 1, 60);
            Assert.False(await mm.IsUpdateTicketsQueueEmptyByTickets(new() { ticket.Id }));
            await mm.UpdateTicketsStateByQueue(tickets);
            Assert.True(await mm.IsUpdateTicketsQueueEmptyByTickets(new() { ticket.Id }));
        }

        await Apply(MatchmakerTicketStateEnum.Matched);
        Assert.Equal(MatchmakerTicketStateEnum.Matched, (await mm.GetTicketByKey(ticket.Id)).State);
        await Apply(MatchmakerTicketStateEnum.Used);
        var used = await mm.GetTicketByKey(ticket.Id);
        Assert.True(used.State == MatchmakerTicketStateEnum.Used && used.UsedTimeUtc > DateTime.UtcNow.AddMinutes(-1));
        await Apply(MatchmakerTicketStateEnum.Completed);
        // A final state takes no further change: the queued request is dropped, nothing is logged.
        await Apply(MatchmakerTicketStateEnum.Waiting);
        Assert.False(await mm.UpdateTicketState(ticket, MatchmakerTicketStateEnum.Canceled));
        Assert.Equal(MatchmakerTicketStateEnum.Completed, (await mm.GetTicketByKey(ticket.Id)).State);

        var logs = await program.WithGame(g => g.TicketStateLogs.Where(x => x.TicketId == ticket.Id).OrderBy(x => x.Id).ToListAsync());
        Assert.Equal(new[] { MatchmakerTicketStateEnum.Matched, MatchmakerTicketStateEnum.Used, MatchmakerTicketStateEnum.Completed },
            logs.Select(x => x.State));
        Assert.All(logs, x => Assert.InRange(x.TimeDiffAfterLastUpdateMs, 0, 60000));
        Assert.Equal(ticket.UpdatedUtc, logs[^1].SettingTimeUtc, TimeSpan.FromMilliseconds(1));

        // States that carry a match need a session.
        var matched = Ticket("a");
        Assert.True(MatchmakingUtilService.IsTicketValid(matched));
        matched.Session = null;
        Assert.False(MatchmakingUtilService.IsTicketValid(matched));
        await mm.RemoveTicketsFromRedis(new() { ticket.Id });
    }

    [Fact]
    public async Task PhotonRoomsAndBeaconsAreSavedReadAndListedInRedis()
    {
        var appId = Unique("app-");
        var room = Room(appId, "r1");
        Assert.True(await mm.SaveAppRoom(room, TimeSpan.FromMinutes(5)));
        var key = MatchmakingUtilService.GetRoomKey(appId, "v1", "eu", "r1");
        Assert.InRange((await Redis("RedisRoomsDatabaseInt").KeyTimeToLiveAsync(key)).Value.TotalMinutes, 4, 5);

        var read = await mm.GetAppRoomByKey(key);
        Assert.Equal((room.Name, room.PhotonAppId, room.PhotonVersion, room.PhotonRegion, room.HostRegion, room.EventId),
            (read.Name, read.PhotonAppId, read.PhotonVersion, read.PhotonRegion, read.HostRegion, read.EventId));
        Assert.Equal((room.ServerState, room.HostingProvider, "gm1", (string)null, true, true, 2, 6),
            (read.ServerState, read.HostingProvider, read.GmBuild, read.PfBuild, read.IsOpen, read.IsVisible, read.PlayerCount, read.MaxPlayerCount));
        // Dates are kept to the second.
        Assert.Equal(new DateTime(2024, 3, 7, 14, 5, 9), read.CreatedUtc);
        Assert.Equal(room.LobbyExpireTimeUtc, read.LobbyExpireTimeUtc, TimeSpan.FromSeconds(1));

        var pfRoom = Room(appId, "r2", EnumHostingProvider.Playfab, gmBuild: null);
        Assert.True(await mm.SaveAppRoom(pfRoom, TimeSpan.FromMinutes(5)));
        var otherVersion = Room(appId, "r3");
        otherVersion.PhotonVersion = "v2";
        Assert.True(await mm.SaveAppRoom(otherVersion, TimeSpan.FromMinutes(5)));

        // A beacon shares the room key layout; it is listed as a beacon and never as a game room.
        var beaconApp = program.Get<IConfiguration>().GetValue<string>("PhotonBeaconAppId");
        var convert = program.Get<RedisConvertService>();
        async Task SaveBeacon(string app, string name)
        {
            var model = convert.ToRedisPhotonRoomModel(Room(app, name, EnumHostingProvider.Local, EnumServerState.Standby, "LOCAL"));
            model.CustomProperties["Beacon"] = 1;
            await Redis("RedisRoomsDatabaseInt").StringSetAsync(MatchmakingUtilService.GetRoomKey(app, "v1", "eu", name),
                Newtonsoft.Json.JsonConvert.SerializeObject(model), TimeSpan.FromMinutes(5));
        }
        var beaconName = Unique("b-");
        await SaveBeacon(beaconApp, beaconName);
        await SaveBeacon(appId, "beacon-in-app");

        var rooms = await mm.GetAllAppRooms(appId, "v1");
        Assert.Equal(new[] { "r1", "r2" }, rooms.Select(x => x.Name).OrderBy(x => x));
        var pf = rooms.Single(x => x.Name == "r2");
        Assert.Equal((EnumHostingProvider.Playfab, "pf1", (string)null), (pf.HostingProvider, pf.PfBuild, pf.GmBuild));

        var beacon = (await mm.GetAllRegionBeacons()).Single(x => x.Name == beaconName);
        Assert.Equal((beaconApp, "eu", "LOCAL", EnumHostingProvider.Local, EnumServerState.Standby),
            (beacon.PhotonAppId, beacon.PhotonRegion, beacon.HostRegion, beacon.HostingProvider, beacon.ServerState));
        Assert.Null(convert.FromRedisModelToBeaconRoom(convert.ToRedisPhotonRoomModel(room)));
    }

    [Fact]
    public void CanJoinRoomChecksTheRoomBeforeItsPlayers()
    {
        var room = Room();
        var seated = new List<MatchmakerTicketRedisModel> { Ticket("a"), Ticket("b") };
        var ticket = Ticket("me", state: MatchmakerTicketStateEnum.Waiting);
        bool Can(PhotonGameRoom r = null, List<MatchmakerTicketRedisModel> all = null, int max = 3, List<string> excluded = null) =>
            mm.CanJoinRoom(r ?? room, all ?? seated, new(), new(), ticket, 0, max, 0, 5, excluded ?? new());
        PhotonGameRoom With(Action<PhotonGameRoom> change) { var r = Room(); change(r); return r; }

        Assert.True(Can());
        Assert.False(Can(excluded: new() { MatchmakingUtilService.GetRoomKey("app", "v1", "eu", "room") }));
        Assert.False(Can(With(r => r.LobbyExpireTimeUtc = DateTime.UtcNow.AddMilliseconds(900))));
        Assert.False(Can(With(r => r.ServerState = EnumServerState.Standby)));
        Assert.True(Can(With(r => r.ServerState = EnumServerState.WaitingForFirstPlayer)));
        Assert.False(Can(With(r => r.EventId = "other")));
        Assert.False(Can(With(r => r.PhotonRegion = "us")));

        // Size counts one seated ticket per account; expired, waiting and other-room tickets don't count.
        Assert.False(Can(max: 2));
        var extra = new List<MatchmakerTicketRedisModel>(seated)
        {
            Ticket("a"), Ticket("c", expired: true), Ticket("d", state: MatchmakerTicketStateEnum.Waiting), Ticket("e", session: "other")
        };
        Assert.True(Can(all: extra));
        // One seated new player (fewer than 5 matches) makes a practice lobby.
        Assert.False(Can(all: new() { Ticket("a", played: 4) }));
        Assert.True(Can(all: new() { Ticket("a", played: 5) }));
    }

    [Fact]
    public void CanJoinRoomFiltersByMatchesPlayedMmrAndPowerSegments()
    {
        // Room: matches played 25 (band [10, 50]), rating (2*1200 + 900) / 3 = 1100, average power 150 (band [100, 200)).
        var seated = new List<MatchmakerTicketRedisModel> { Ticket("a", 1200, 100), Ticket("b", 900, 200) };
        bool Can(MatchmakingTicketFilteringTypeEnum filter, int mmr = 1100, decimal power = 150, int played = 25, decimal delta = 150,
            List<MatchmakerTicketRedisModel> all = null)
        {
            var ticket = Ticket("me", mmr, power, played, MatchmakerTicketStateEnum.Waiting);
            return mm.CanJoinRoom(Room(), all ?? seated, new() { 0, 10, 50 }, new() { 0, 100, 200 }, ticket, filter, 6, delta, 5, new());
        }

        var played = MatchmakingTicketFilteringTypeEnum.MATCHESPLAYED;
        Assert.True(Can(played, played: 10) && Can(played, played: 50));
        Assert.False(Can(played, played: 9) || Can(played, played: 51));
        Assert.True(Can(played, played: 500, all: new()));

        var mmr = MatchmakingTicketFilteringTypeEnum.MMR;
        Assert.True(Can(mmr, mmr: 1250) && Can(mmr, mmr: 950));
        Assert.False(Can(mmr, mmr: 1251) || Can(mmr, mmr: 1300, delta: 199));
        Assert.True(Can(mmr, mmr: 3000, all: new()));

        var power = MatchmakingTicketFilteringTypeEnum.POWER;
        Assert.True(Can(power, power: 100) && Can(power, power: 199.9m));
        Assert.False(Can(power, power: 200) || Can(power, power: 99));
        Assert.False(Can(power | mmr, power: 150, mmr: 1300));
        Assert.True(Can(power | mmr | played));
    }

    [Fact]
    public void TeamRatingAndPowerAreComputedFromTicketsAndSetups()
    {
        var tickets = new List<MatchmakerTicketRedisModel> { Ticket("a", 1200, 100), Ticket("b", 900, 200), Ticket("c", 1000, 60) };
        Assert.Equal(1100, MatchmakingUtilService.GetTeamMmr(tickets));
        Assert.Equal(1400, MatchmakingUtilService.GetTeamMmr(1500, 1200));
        Assert.Equal(360, MatchmakingUtilService.GetTeamPower(tickets));
        Assert.Equal(120, MatchmakingUtilService.GetAverageTicketsPower(tickets));
        Assert.Equal((0, 0m, 0m), (MatchmakingUtilService.GetTeamMmr(new List<MatchmakerTicketRedisModel>()),
            MatchmakingUtilService.GetTeamPower(new List<MatchmakerTicketRedisModel>()), MatchmakingUtilService.GetAverageTicketsPower(new())));

        // A room counts the newest seated ticket of each account.
        var older = Ticket("a", 600, 10);
        older.CreatedUtc = DateTime.UtcNow.AddMinutes(-1);
        tickets.Add(older);
        tickets.Add(Ticket("d", 2000, 1000, state: MatchmakerTicketStateEnum.Waiting));
        Assert.Equal(1100, MatchmakingUtilService.GetRoomRating(Room(), tickets));
        Assert.Equal(120, MatchmakingUtilService.GetRoomAveragePower(Room(), tickets));

        var constants = new Dictionary<string, decimal>
        {
            ["power_calculation_multiplier_character_level"] = 2.5m, ["power_calculation_multiplier_character_tier"] = 4,
            ["power_calculation_multiplier_weapon_level"] = 1.5m, ["power_calculation_multiplier_weapon_rank"] = 3
        };
        var setup = new PlayerMatchSetupInfoDto { CharacterLevel = 10, CharacterTier = 3, WeaponLevel = 10, WeaponStars = 2 };
        Assert.Equal(25 + 12 + 15 + 6, mm.GetPlayerPower(setup, constants));
        Assert.Equal(2 * 58, mm.GetTeamPower(new List<PlayerMatchSetupInfoDto> { setup, setup }, constants));
        // A missing multiplier counts as 1.
        constants.Remove("power_calculation_multiplier_weapon_rank");
        Assert.Equal(25 + 12 + 15 + 2, mm.GetPlayerPower(setup, constants));
    }

    [Fact]
    public void HostingRegionsAreOrderedByDistanceAndMappedToPhotonRegions()
    {
        var gameye = program.Get<HostingProviderGameyeService>();
        // From Barcelona.
        Assert.Equal(new[] { "Madrid", "Paris", "Frankfurt", "London", "Amsterdam", "Warsaw" },
            mm.SortGeoCoordinatesByLatLong(gameye.GetPreferredHostingRegionsCoordinatesByPhotonRegion("eu"), 41.39f, 2.17f));
        // From Dublin.
        Assert.Equal(new[] { "NorthEurope", "WestEurope" }, mm.SortGeoCoordinatesByLatLong(
            program.Get<HostingProviderPlayfabService>().GetPreferredHostingRegionsCoordinatesByPhotonRegion("eu"), 53.35f, -6.26f));
        // No location keeps the given order; no regions give none.
        Assert.Equal(gameye.GetPreferredHostingRegions("us"),
            mm.SortGeoCoordinatesByLatLong(gameye.GetPreferredHostingRegionsCoordinatesByPhotonRegion("us"), 0, 0));
        Assert.Empty(mm.SortGeoCoordinatesByLatLong(gameye.GetPreferredHostingRegionsCoordinatesByPhotonRegion("mars"), 10, 10));

        Assert.Equal(new[] { "asia", "eu", "usw", "us", "sa", "kr", "jp", "eu" },
            new[] { "Mumbai", "Warsaw", "Seattle", "Ashburn", "Sao Paulo", "Seoul", "Tokyo", "LOCAL" }
                .Select(MatchmakingUtilService.GetPhotonRegionByHostRegion));
    }

    [Fact]
    public async Task ReadyHostingProviderActivatesAStandbyRoomByType()
    {
        var local = await mm.CreateHostProviderServiceAsync(EnumHostingProvider.Local);
        Assert.IsType<HostingProviderLocalService>(local);
        var localSession = await local.ActivateStandbyRoom(new ActivateStandbyRoomDto
        {
            AvailableRooms = new()
            {
                Room(name: "g", state: EnumServerState.Standby), Room(name: "busy", provider: EnumHostingProvider.Local),
                Room(name: "l1", provider: EnumHostingProvider.Local, state: EnumServerState.Standby),
                Room(name: "l2", provider: EnumHostingProvider.Local, state: EnumServerState.Standby)
            }
        });
        Assert.Equal(("l1", "eu", "LOCAL", EnumHostingProvider.Local),
            (localSession.SessionName, localSession.PhotonRegion, localSession.HostingRegion, localSession.HostingProvider));

        // Gameye: locations required for the build come from the database; the oldest matching standby room is taken.
        // The entity's key properties have no setters, so the row is written with SQL.
        var (build, gameyeType, requirements) = (Unique("gm-"), (int)EnumHostingProvider.Gameye, "{\"Warsaw\":2,\"Paris\":0,\"Seoul\":1}");
        await program.WithGame(g => g.Database.ExecuteSqlInterpolatedAsync($@"INSERT INTO ""OrchestrationLocationRequirements""
            (""BuildId"", ""HostProvider"", ""LocationRequirements"") VALUES ({build}, {gameyeType}, {requirements})"));
        var gameye = await mm.CreateHostProviderServiceAsync(EnumHostingProvider.Gameye);
        var version = new GameVersion { GmBuild = build, Alias = "alias-1" };
        Assert.Equal(new[] { "Warsaw", "Seoul" }, await gameye.GetAvailableStandbyLocations(version));
        Assert.Null(await gameye.GetAvailableStandbyLocations(new GameVersion { GmBuild = Unique("none-") }));
        var t0 = DateTime.UtcNow;
        var gameyeSession = await gameye.ActivateStandbyRoom(new ActivateStandbyRoomDto
        {
            HostingRegion = "Seoul", GameVersion = version, AvailableRooms = new()
            {
                Room(name: "new", state: EnumServerState.Standby, hostRegion: "Seoul", gmBuild: build, created: t0),
                Room(name: "old", state: EnumServerState.Standby, hostRegion: "Seoul", gmBuild: build, created: t0.AddMinutes(-5)),
                Room(name: "x1", state: EnumServerState.Standby, hostRegion: "Seoul", gmBuild: "other", created: t0.AddMinutes(-9)),
                Room(name: "x2", state: EnumServerState.Standby, hostRegion: "Warsaw", gmBuild: build, created: t0.AddMinutes(-9)),
                Room(name: "x3", hostRegion: "Seoul", gmBuild: build, created: t0.AddMinutes(-9)),
                Room("app", "x4", EnumHostingProvider.Local, EnumServerState.Standby, "Seoul", build, t0.AddMinutes(-9))
            }
        });
        Assert.Equal(("old", "kr", "Seoul", EnumHostingProvider.Gameye),
            (gameyeSession.SessionName, gameyeSession.PhotonRegion, gameyeSession.HostingRegion, gameyeSession.HostingProvider));

        // PlayFab: logged in by Init, a server is requested by build alias in the hosting region.
        var playfab = await mm.CreateHostProviderServiceAsync(EnumHostingProvider.Playfab);
        var pfSession = await playfab.ActivateStandbyRoom(new ActivateStandbyRoomDto { HostingRegion = "EastUs", GameVersion = version });
        Assert.False(string.IsNullOrEmpty(pfSession.SessionName));
        Assert.Equal(("us", "EastUs", EnumHostingProvider.Playfab), (pfSession.PhotonRegion, pfSession.HostingRegion, pfSession.HostingProvider));
        Assert.Null(await playfab.ActivateStandbyRoom(new ActivateStandbyRoomDto { HostingRegion = "EastUs", GameVersion = new GameVersion() }));

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => mm.CreateHostProviderServiceAsync(EnumHostingProvider.None));
    }
}
