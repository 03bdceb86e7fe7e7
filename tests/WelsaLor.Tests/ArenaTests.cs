/*
 * Integration tests drive ArenaService against the shared program fixture. Each test seeds its own
 * game-data version with an ArenaRoyale event, reward pools, a price pool and event setups, then
 * opens a game scope on that version and resolves the service from it. Players are new accounts
 * with 100 Gold that are given leaderboard scores. Bans are written straight into the game
 * database. Results are checked through the service's return values and by reading the database
 * through the fixture. Event and character ids come from LiveSeed.Id, so tests sharing the
 * collection's database keep apart.
 */
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using WelsaLor.Data;

namespace WelsaLor.Tests;

[Collection("Program")]
public class ArenaTests
{
    private readonly ProgramFixture program;

    public ArenaTests(ProgramFixture program) => this.program = program;

    /// <summary>An arena event (running, or ended when endHours is negative) with its leaderboard pools, premium price and limits.</summary>
    private async Task<(string Version, string EventId)> SeedArena(double endHours = 24)
    {
        // A fresh event id per call keeps each test's arena, leaderboard and rewards separate in
        // the shared database.
        var eventId = LiveSeed.Id("ar-");
        // The daily match constant is 3, so a character gets battle ids 1 to 3 per day. Pool 1
        // gives rank 1 the topPool (30 Gem) and ranks 2 and 3 the podiumPool (10 Gem); lower ranks
        // get nothing. The NFTRanks table is built by reflection: its header lists every property,
        // and its one row puts true in bool columns, rank in NameID and 1 everywhere else.
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold"),
            LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader, LiveSeed.Event("ArenaRoyale", eventId, endHours: endHours)),
            LiveSeed.Constants(("arena_royale_daily_match_count", 3)),
            LiveSeed.Table(Arena.NFTRanks.TableName, string.Join(",", typeof(Arena.NFTRanks).GetProperties().Select(x => x.Name)),
                string.Join(",", typeof(Arena.NFTRanks).GetProperties().Select(x => x.PropertyType == typeof(bool) ? "true" : x.Name == "NameID" ? "rank" : "1"))),
            LiveSeed.Table(Arena.Leaderboard.TableName, "PoolID,MinRank,MaxRank,RewardPoolID", "1,1,1,topPool", "1,2,3,podiumPool"),
            LiveSeed.RewardPools(("topPool", "Gem", 30), ("podiumPool", "Gem", 10)),
            LiveSeed.PricePools(("premiumArena", "Gold", 50)));
        // The setups link the event to leaderboard pool 1 and the premiumArena price of 50 Gold.
        // They allow one premium player and one public-borrow battle per day.
        await program.SetEventSetups(version, eventId, ("event_arenaroyale_leaderboardPoolID", "1"), ("event_arenaroyale_premium_pricePoolID", "premiumArena"),
            ("event_arenaroyale_premium_playerLimit", "1"), ("event_arenaroyale_public_borrow_maxplaycount", "1"));
        return (version, eventId);
    }

    /// <summary>
    /// Creates one new account per score, in the given order, so the returned index matches the
    /// index in scores. Each account starts with 100 Gold.
    /// </summary>
    private async Task<List<string>> Players(ArenaService arena, string eventId, params int[] scores)
    {
        var accounts = new List<string>();
        foreach (var score in scores)
        {
            var accountId = await program.NewAccount(("Gold", 100));
            await arena.ApplyLeaderboardScore(accountId, eventId, score);
            accounts.Add(accountId);
        }
        return accounts;
    }

    /// <summary>
    /// Adds an AccountBan dated now, with an empty reason, directly to the game database rather
    /// than through the service.
    /// </summary>
    private Task Ban(string accountId) => program.WithGame(db =>
    {
        db.AccountBans.Add(new AccountBan { AccountId = accountId, CreatedAt = DateTime.UtcNow, AccountBanReason = new AccountBanReason() });
        return db.SaveChangesAsync();
    });

    [Fact]
    public async Task LeaderboardShowsTheTopTenAndThePlayersWindowAndPremiumIsBoughtUpToTheLimit()
    {
        var (version, eventId) = await SeedArena();
        using var scope = await program.GameScope(version);
        var arena = scope.Service<ArenaService>();
        // The scores are 990, 980, down to 750 for players[0] to players[24], so players[i] starts
        // at rank i + 1.
        var players = await Players(arena, eventId, Enumerable.Range(1, 25).Select(x => 1000 - x * 10).ToArray());
        // players[24] goes from 750 to 750 + 500 - 10 = 1240, above players[0]'s 990. That shifts
        // everyone else down one rank, so players[18] moves from rank 19 to rank 20.
        await arena.ApplyLeaderboardScore(players[24], eventId, 500);
        await arena.ApplyLeaderboardScore(players[24], eventId, -10);
        // absent joins with a score of 0. It counts in MemberCount (25 + 1 = 26) but holds no rank
        // on the board.
        var absent = (await Players(arena, eventId, 0)).Single();
        // players[1] holds rank 3 after the reorder and is banned only after scoring.
        await Ban(players[1]);

        // Rank 20 sees ranks 1-10 and 12-21; the score changes moved the last player to the top.
        var board = await arena.GetArenaLeaderboard(players[18], eventId, false);
        Assert.Equal(Enumerable.Range(1, 10).Concat(Enumerable.Range(12, 10)), board.Lederboard.Select(x => x.Rank));
        Assert.Equal((players[24], 1240), (board.Lederboard[0].AccountId, board.Lederboard[0].LeaderboardScore));
        Assert.Equal(players[18], board.Lederboard.Single(x => x.Rank == 20).AccountId);
        Assert.Equal(26, board.MemberCount);
        // A player off the board (no score) sees the last eight; the banned player keeps the rank but is flagged.
        Assert.Equal(Enumerable.Range(1, 10).Concat(Enumerable.Range(18, 8)), (await arena.GetArenaLeaderboard(absent, eventId, false)).Lederboard.Select(x => x.Rank));
        Assert.True(await program.WithGame(db => db.AccountArenas.Where(x => x.AccountId == players[1]).Select(x => x.IsRewarded && x.IsRewardShowed).SingleAsync()));

        // Premium arena is paid from its price pool, once, up to the player limit.
        var bought = await arena.BuyPremiumArena(players[0], new() { EventID = eventId, Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1");
        Assert.True(bought.Arena.IsPremium);
        // The 100 starting Gold minus the 50 Gold premium price.
        Assert.Equal(50m, await program.Quantity(players[0], "Gold"));
        Assert.Equal("SR_ArenaAlreadyPremium", (await arena.BuyPremiumArena(players[0], new() { EventID = eventId, Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1")).ErrorCode);
        // players[2] is refused because players[0] already fills the premium player limit of 1.
        Assert.Equal("SR_ArenaLimitReached", (await arena.BuyPremiumArena(players[2], new() { EventID = eventId, Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1")).ErrorCode);
        // With the premium flag set, the board lists premium members only, and here that is
        // players[0] alone.
        Assert.Equal(players[0], Assert.Single((await arena.GetArenaLeaderboard(players[0], eventId, true)).Lederboard).AccountId);
    }

    [Fact]
    public async Task ArenaBattlesStopAtTheDailyAndBorrowCapsAndAreUpdatedAndDeleted()
    {
        var (version, eventId) = await SeedArena();
        using var scope = await program.GameScope(version);
        var arena = scope.Service<ArenaService>();
        var accountId = await program.NewAccount();
        var now = DateTime.UtcNow;
        // Builds a Character with only InternalId set, which is all AddArenaBattle receives about
        // it.
        Character Hero(string id) => new() { InternalId = id };
        string hero = LiveSeed.Id("char-"), borrowed = LiveSeed.Id("char-"), borrowed2 = LiveSeed.Id("char-");

        // The daily cap of 3 yields battle ids 1, 2 and 3 for the owned hero (borrow type 0), and
        // the fourth call is refused.
        for (var i = 1; i <= 3; i++)
            Assert.Equal(i, (await arena.AddArenaBattle(accountId, eventId, Hero(hero), 0, now)).Data.BattleId);
        Assert.True((await arena.AddArenaBattle(accountId, eventId, Hero(hero), 0, now)).IsError());

        // The last battle gets its result; deleting it frees one run.
        Assert.False((await arena.UpdateArenaBattle(accountId, eventId, hero, now, MatchResult.Win, 5, 2, 40)).IsError());
        // Saves the scope's GameContext so the update is stored before the fixture's separate
        // context reads the battles.
        await scope.Service<GameContext>().SaveChangesAsync();
        var battles = await program.WithGame(db => db.ArenaBattles.Where(x => x.CharacterId == hero).OrderBy(x => x.BattleId).ToListAsync());
        // The arguments 5, 2 and 40 are stored as Trophies, Crown and Score.
        Assert.Equal(((int)MatchResult.Win, 40, 5, 2), (battles[2].MatchResult, battles[2].Score, battles[2].Trophies, battles[2].Crown));
        await arena.DeleteLastArenaBattle(accountId, eventId, hero, now);
        // After the delete, two battles count for today, so the next id is 3 again.
        Assert.Equal(3, (await arena.AddArenaBattle(accountId, eventId, Hero(hero), 0, now)).Data.BattleId);

        // One public-borrow battle a day, whatever the character.
        Assert.False((await arena.AddArenaBattle(accountId, eventId, Hero(borrowed), 2, now)).IsError());
        Assert.Equal("SR_MaxArenaDailyMatchesPlayed", (await arena.AddArenaBattle(accountId, eventId, Hero(borrowed2), 2, now)).ErrorCode);
        // A lent character counts only its battles in this arena, not the owner's elsewhere.
        var lent = LiveSeed.Id("char-");
        var owner = await program.NewAccount();
        await program.WithGame(db =>
        {
            // The owner's battles sit in another arena, dated today, with ids 1 to 3. They would
            // fill the daily cap if they counted here.
            var ownerArena = AccountArena.CreateArena(owner, LiveSeed.Id("ar-"));
            db.ArenaBattles.AddRange(Enumerable.Range(1, 3).Select(i => new ArenaBattle { Arena = ownerArena, CharacterId = lent, BattleId = i, Date = DateOnly.FromDateTime(now), ChangeTime = now }));
            return db.SaveChangesAsync();
        });
        // Without a borrow record linking the lent character to accountId, a type-1 battle is
        // refused.
        Assert.Equal("SR_ArenaNotFound", (await arena.AddArenaBattle(accountId, eventId, Hero(lent), 1, now)).ErrorCode);
        await program.WithGame(db =>
        {
            // The borrow record ties accountId to owner's lending offer for the lent NFT, in the
            // Lended state.
            db.CharacterBorrow.Add(new CharacterBorrow { AccountId = accountId, Lendign = new CharacterLendingOffer { NftId = lent, LenderId = owner, State = (int)VerkoSdk.EnumLendingOfferState.Lended } });
            return db.SaveChangesAsync();
        });
        // The first battle in this arena gets id 1, despite the owner's three battles elsewhere.
        Assert.Equal(1, (await arena.AddArenaBattle(accountId, eventId, Hero(lent), 1, now)).Data.BattleId);
        // Three days later the 24-hour event has ended.
        Assert.Equal("SR_EventNotRunning", (await arena.AddArenaBattle(accountId, eventId, Hero(hero), 0, now.AddDays(3))).ErrorCode);
    }

    [Fact]
    public async Task EndedArenaRewardsAreQueuedPerRankWithAMessageAndBannedPlayersGetNothing()
    {
        // endHours of -1 makes the event end an hour ago, so collecting and distributing apply at
        // once.
        var (version, eventId) = await SeedArena(endHours: -1);
        using var scope = await program.GameScope(version);
        var arena = scope.Service<ArenaService>();
        // Scores 40, 30, 20 and 10 give ranks 1 to 4. Banning players[1] removes rank 2 from the
        // rewards.
        var players = await Players(arena, eventId, 40, 30, 20, 10);
        await Ban(players[1]);

        // Collecting shows the rank once the arena has ended.
        Assert.Equal(4, (await arena.CollectArenaLeaderboardReward(players[3], eventId)).Rank);
        // A second collect by the same player fails.
        Assert.Equal("SR_ArenaNotFound", (await arena.CollectArenaLeaderboardReward(players[3], eventId)).ErrorCode);

        var worker = new WorkerState("ArenaRewardDistributor", EnumWorkerSeverity.NoMonitor, DateTime.UtcNow, 0, 0, version, version);
        await arena.DistributeArenaRewards(worker, 3600);
        // The second run over the same ended arena queues nothing more; exactly two entries are
        // found below.
        await arena.DistributeArenaRewards(worker, 3600);
        Assert.Equal(10, worker.Status);

        var queued = await program.WithGame(db => db.RewardsQueue.Where(x => x.EventId == eventId).OrderBy(x => x.UtcCreated).ToListAsync());
        // Rank 1 gets topPool and rank 3 gets podiumPool. The banned rank 2 is skipped, and rank 4
        // lies outside the pool's ranks 1 to 3.
        Assert.Equal(new[] { players[0], players[2] }, queued.Select(x => x.AccountId));
        // Each queued entry holds the pool's reward plus a rank entry named after the NFTRanks
        // row's NameID, with the player's rank as its amount.
        Assert.Equal(new[] { "Gem, 30", "rank, 1" }, queued[0].Rewards);
        Assert.Equal(new[] { "Gem, 10", "rank, 3" }, queued[1].Rewards);
        // The 3600-second delay passed to DistributeArenaRewards puts the reward time about an
        // hour ahead. Checking against 55 minutes leaves room for the test's own run time.
        Assert.All(queued, x => Assert.True(x.UtcRewardTime > DateTime.UtcNow.AddMinutes(55) && x.Status == EnumRewardSendStatus.Pending));

        var messages = await program.WithGame(db => db.InboxMessages.Where(x => x.Sender == InboxMessageSenderType.Arena && players.Contains(x.AccountIds[0])).ToListAsync());
        // Messages go to ranks 1, 3 and 4, so the player who already collected still gets one.
        Assert.Equal(new[] { "1", "3", "4" }, messages.Select(x => x.Params[3]).Order());
        Assert.DoesNotContain(messages, x => x.AccountIds[0] == players[1]);
        // The first three params list the top three ranks, the banned player included, each as n
        // followed by the account id.
        Assert.Equal(new[] { "n" + players[0], "n" + players[1], "n" + players[2] }, messages[0].Params[..3]);
        // Every arena row of the event ends marked IsRewarded, the banned and already collected
        // ones included.
        Assert.True(await program.WithGame(db => db.AccountArenas.Where(x => x.EventId == eventId).AllAsync(x => x.IsRewarded)));
    }
}
