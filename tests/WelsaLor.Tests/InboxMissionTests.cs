/*
 * Integration tests that seed game-data tables, Redis event setups and database rows, then drive
 * InboxService, MissionService and GameEventService and check listings, error codes and inventory
 * quantities. LiveSeed builds each table as CSV with an all-string type row and builds calendar
 * rows timed relative to now. AddTables returns a game-data version, and that version has to exist
 * before SetEventSetups writes the matching Redis hash and before GameScope opens a scope whose
 * services read those tables. Every event and account id gets a random suffix, so tests that share
 * the one ProgramFixture database and Redis do not see each other's rows.
 */
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StackExchange.Redis;
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// Seeding shared by the inbox, mission, live-event and arena tests: game-data tables, event
/// calendar rows, the event setups the worker would write to Redis, accounts and items.
/// </summary>
public static class LiveSeed
{
    /// <summary>
    /// The twelve columns match the order of the fields that Event writes; EventSetupID is filled
    /// as "setup_" plus the event id, the same id SetEventSetups gives the Redis value.
    /// </summary>
    public const string EventHeader = "EventType,EventID,NameID,DescID,StartTime,EndTime,ComingSoonHours,MinCareerXP,IsEnabled,EventSetupID,PeriodHour,ParentEventID";

    /// <summary>
    /// Appends the first 12 hex characters of a hyphen-free GUID, so Id("acc-") yields a
    /// 16-character id that stays unique across tests sharing the database.
    /// </summary>
    public static string Id(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    /// <summary>A table from its header and rows; the type row is all strings (GetGameData skips it).</summary>
    public static (string, string) Table(string key, string header, params string[] rows) =>
        (key, TestGameData.Csv(header, string.Join(",", header.Split(',').Select(_ => "string")), rows));

    /// <summary>An EventCalendar row running (or ended, with negative hours) around now.</summary>
    public static string Event(string type, string id, double startHours = -24, double endHours = 24, int minCareer = 0, string parent = "", decimal periodHour = 0) =>
        $"{type},{id},n,d,{DateTime.UtcNow.AddHours(startHours):yyyy-MM-dd HH:mm:ss},{DateTime.UtcNow.AddHours(endHours):yyyy-MM-dd HH:mm:ss},0,{minCareer},true,setup_{id},{periodHour},{parent}";

    /// <summary>Game items the store may grant or burn from the inventory.</summary>
    public static (string, string) Items(params string[] ids) =>
        Table(GameItem.TableName, "ItemID,NameID,Category,IsTradable,Rarity,Color,DescriptionID", ids.Select(x => $"{x},{x},c,false,common,white,d").ToArray());

    /// <summary>Reward pools that always give a fixed amount: (pool, item, amount).</summary>
    public static (string, string) RewardPools(params (string Pool, string Item, int Amount)[] pools) =>
        Table(RewardPool.TableName, "ID,RNGMethod,RewardType,RewardID,AmountMin,AmountMax,Chance", pools.Select(x => $"{x.Pool},roll_each,item,{x.Item},{x.Amount},{x.Amount},100").ToArray());

    /// <summary>Price pools paid in inventory items: (pool, item, amount).</summary>
    public static (string, string) PricePools(params (string Pool, string Item, int Amount)[] pools) =>
        Table(Prices.TableName, "ID,Platform,PriceType,ItemID,Amount", pools.Select(x => $"{x.Pool},All,item,{x.Item},{x.Amount}").ToArray());

    /// <summary>
    /// Each (Key, Value) pair becomes one "Key,Value" row of the constants table, with the decimal
    /// written through string interpolation.
    /// </summary>
    public static (string, string) Constants(params (string Key, decimal Value)[] values) =>
        Table(ConstantsDto.TableName, "Key,Value", values.Select(x => $"{x.Key},{x.Value}").ToArray());

    /// <summary>Writes an event's setups to the Redis hash the event-setup worker fills for a game-data version.</summary>
    public static async Task SetEventSetups(this ProgramFixture program, string version, string eventId, params (string Stat, string Value)[] stats)
    {
        // The database index comes from configuration; GetValue<int> returns 0 when the key is
        // absent, so the hash then lands in database 0.
        var db = program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:RedisEventSetupsInt"));
        // StartTime is a day back so the setup counts as started; every stat becomes one Setup row
        // carrying the same "setup_"-prefixed id the calendar row names.
        var value = new RedisEventSetupValue
        {
            EventID = eventId, EventSetupID = "setup_" + eventId, IsEnabled = true, StartTime = DateTime.UtcNow.AddDays(-1), LastUpdated = DateTime.UtcNow,
            EventSetups = stats.Select(x => new EventCalendar.Setup { SetupID = "setup_" + eventId, StatType = x.Stat, StatValue = x.Value }).ToList()
        };
        // The hash is keyed by game-data version and the field by event id, so a second call for
        // the same event replaces the earlier setups rather than adding to them.
        await db.HashSetAsync(IGameDataService.GetHashKey(version), eventId, JsonConvert.SerializeObject(value));
    }

    /// <summary>A new player account holding the given inventory items.</summary>
    public static async Task<string> NewAccount(this ProgramFixture program, params (string Item, decimal Quantity)[] items)
    {
        // The id is created outside the lambda so it can be returned after WithGame has saved the
        // rows.
        var accountId = Id("acc-");
        await program.WithGame(async db =>
        {
            var account = PlayerAccount.New(accountId);
            account.Nickname = "n" + accountId;
            db.PlayerAccounts.Add(account);
            // The inventory rows go into the same SaveChangesAsync as the account, so the account
            // and its items are stored together.
            db.AccountItems.AddRange(items.Select(x => new AccountItem { AccountId = accountId, ItemId = x.Item, Quantity = x.Quantity }));
            // The saved-row count is returned only so that WithGame has a result to hand back.
            return await db.SaveChangesAsync();
        });
        return accountId;
    }

    /// <summary>
    /// FirstOrDefaultAsync on a decimal gives 0 when the account holds no row for the item, which
    /// is what lets tests assert 0m for items never granted.
    /// </summary>
    public static Task<decimal> Quantity(this ProgramFixture program, string accountId, string item) =>
        program.WithGame(db => db.AccountItems.Where(x => x.AccountId == accountId && x.ItemId == item).Select(x => x.Quantity).FirstOrDefaultAsync());

    /// <summary>
    /// GetRequiredService throws when T is not registered, so a missing registration fails the test
    /// at once instead of returning null.
    /// </summary>
    public static T Service<T>(this IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();
}

/// <summary>
/// In xUnit, tests in the "Program" collection share one ProgramFixture and do not run in parallel
/// with each other.
/// </summary>
[Collection("Program")]
public class InboxMissionTests
{
    private readonly ProgramFixture program;

    public InboxMissionTests(ProgramFixture program) => this.program = program;

    /// <summary>
    /// Seeds four messages and their rewards, then reads, claims (including two claims at once from
    /// separate scopes), makes a claim the store refuses and finally runs claim-all.
    /// </summary>
    [Fact]
    public async Task InboxIsReadAndClaimedOnceWithItemAndPoolRewardsGrantedThroughTheStore()
    {
        // Gem is granted directly by a reward row; inboxPool rolls Gold with AmountMin and
        // AmountMax both 7 and chance 100, so it gives exactly 7.
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold"), LiveSeed.RewardPools(("inboxPool", "Gold", 7)));
        var accountId = await program.NewAccount();
        var other = await program.NewAccount();
        // Ids are only known after the first SaveChangesAsync inside the lambda, so they are
        // captured into these locals for use after it.
        int mine = 0, expired = 0, foreign = 0, broken = 0;
        await program.WithGame(async db =>
        {
            // Each message is addressed to one account through AccountIds, and its validity window
            // runs from fromDays to endDays relative to now.
            InboxMessage Message(string acc, int fromDays, int endDays) => new()
            {
                AccountIds = new[] { acc }, IsEnabled = true, FromDateUTC = DateTime.UtcNow.AddDays(fromDays), EndDateUTC = DateTime.UtcNow.AddDays(endDays),
                Sender = InboxMessageSenderType.Admin, Type = InboxMessageType.Reward, TitleLocId = "t"
            };
            // Index 0 is active for the account, index 1 ended two days ago (window -3 to -2),
            // index 2 is active but addressed to the other account, and index 3 is active for the
            // account.
            var messages = new[] { Message(accountId, -1, 1), Message(accountId, -3, -2), Message(other, -1, 1), Message(accountId, -1, 1) };
            db.InboxMessages.AddRange(messages);
            await db.SaveChangesAsync();
            (mine, expired, foreign, broken) = (messages[0].Id, messages[1].Id, messages[2].Id, messages[3].Id);
            // Rewards need the generated message ids, which is why they are saved in a second
            // step; the broken message points at a pool that no seeded table defines.
            db.InboxMessageRewards.AddRange(
                new InboxMessageReward { MessageId = mine, ItemId = "Gem", Amount = 5 },
                new InboxMessageReward { MessageId = mine, RewardPoolId = "inboxPool" },
                new InboxMessageReward { MessageId = expired, ItemId = "Gem", Amount = 100 },
                new InboxMessageReward { MessageId = foreign, ItemId = "Gem", Amount = 100 },
                new InboxMessageReward { MessageId = broken, RewardPoolId = "missingPool" });
            return await db.SaveChangesAsync();
        });

        // A scope opened for this version makes the services read the tables just added.
        using var scope = await program.GameScope(version);
        var inbox = scope.Service<InboxService>();

        // Only the active message addressed to the account is listed, with its rewards.
        var listed = (await inbox.GetAccountInboxMessages(accountId)).Where(x => x.Id == mine || x.Id == expired || x.Id == foreign).ToList();
        // The filter keeps the check free of messages that other tests send to every account; the
        // broken message is left out of it on purpose and is claimed later.
        Assert.Equal(mine, Assert.Single(listed).Id);
        // Two rewards: the 5-Gem item row and the inboxPool row.
        Assert.Equal(2, listed[0].Rewards.Count);
        Assert.Null(listed[0].ReadMessage);
        // The expired message is not returned even when asked for by id.
        Assert.Null(await inbox.GetInboxMessage(accountId, expired));

        // Reading marks the message read, not claimed.
        var read = await inbox.ReadInboxMessages(accountId, new List<int> { mine, foreign });
        // Both mine and foreign were asked for, yet only one read row comes back, because foreign
        // is addressed to the other account.
        var readRow = Assert.Single(read.ReadMessages);
        Assert.NotNull((await inbox.GetReadInboxMessage(accountId, mine))?.ReadDate);
        Assert.Null((await inbox.GetReadInboxMessage(accountId, mine))?.ClaimDate);

        // Claiming grants the item and the pool through the store; the expired and foreign
        // messages give nothing, and a claim at the same time or later grants nothing more.
        using var second = await program.GameScope(version);
        // The first claim runs in the first scope and the second in a new scope with its own
        // InboxService, and both run at the same time through Task.WhenAll.
        var claims = await Task.WhenAll(inbox.ClaimInboxMessages(accountId, new List<int> { mine, expired, foreign }),
            second.Service<InboxService>().ClaimInboxMessages(accountId, new List<int> { mine }));
        Assert.All(claims, x => Assert.False(x.IsError()));
        // Neither claim reports an error, yet only one read message comes back across both
        // results, so the second claim added nothing.
        Assert.Single(claims.SelectMany(x => x.ReadMessages));
        // Gem 5 comes from the item row and Gold 7 from one roll of inboxPool; doubled amounts
        // would mean mine was granted twice.
        Assert.Equal((5m, 7m), (await program.Quantity(accountId, "Gem"), await program.Quantity(accountId, "Gold")));
        Assert.NotNull((await inbox.GetReadInboxMessage(accountId, mine))?.ClaimDate);
        // The claim leaves a transaction of type ClaimInboxMessageReward for the account, with the
        // message id as a string in Param2.
        Assert.True(await program.WithGame(db => db.Transactions.AnyAsync(x => x.AccountId == accountId && x.Type == EnumTransactionType.ClaimInboxMessageReward && x.Param2 == mine.ToString())));

        // A claim that the store refuses leaves the message unclaimed.
        Assert.True((await inbox.ClaimInboxMessages(accountId, new List<int> { broken })).IsError());
        Assert.Null((await inbox.GetReadInboxMessage(accountId, broken))?.ClaimDate);

        // Claim-all after all this leaves Gem at 5, so mine is not granted again, and the other
        // account still has no Gem from its message.
        await inbox.ClaimAllInboxMessages(accountId);
        Assert.Equal(5m, await program.Quantity(accountId, "Gem"));
        Assert.Equal(0m, await program.Quantity(other, "Gem"));
    }

    /// <summary>
    /// Sends battle-pass, arena and reward-lock system messages, checks the parameters each
    /// carries, and then claims the first two.
    /// </summary>
    [Fact]
    public async Task SystemMessagesCarryTheirParametersAndBattlePassRewardsAreClaimable()
    {
        // bpTierPool grants exactly 3 Gold per roll.
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold"), LiveSeed.RewardPools(("bpTierPool", "Gold", 3)));
        var accountId = await program.NewAccount();
        using var scope = await program.GameScope(version);
        var inbox = scope.Service<InboxService>();
        var eventId = LiveSeed.Id("bp-");

        // The battle-pass message gets tier 4, a true flag, two rows of the same tier pool and one
        // extra item of 2 Gem.
        await inbox.SendBattlePassEndedMessage(accountId, new EventCalendar { EventID = eventId }, 4, true,
            new List<BattlePassPool> { new() { RewardPoolID = "bpTierPool" }, new() { RewardPoolID = "bpTierPool" } },
            new List<GameItemsDto> { new() { item_name = "Gem", amount = 2 } });
        // arenaPool is not a seeded reward pool; the arena message only names it among its
        // parameters.
        await inbox.SendArenaEndedMessage(accountId, new Arena.Leaderboard { RewardPoolID = "arenaPool" }, 5, "first", "second", null);
        // This call takes no account id, yet the assertions below find the message in this
        // account's inbox and in the inbox of an account created later.
        await inbox.SendRewardLockStateChangedMessage(true, 5400);

        // Keeps every message whose sender is not RewardsSender, and only those RewardsSender
        // messages whose first parameter is "1".
        var messages = (await inbox.GetAccountInboxMessages(accountId)).Where(x => x.Sender != InboxMessageSenderType.RewardsSender || x.Params[0] == "1").ToList();
        var battlePass = Assert.Single(messages, x => x.Sender == InboxMessageSenderType.BattlePass);
        // The true flag shows up as "1" after the event id and the tier.
        Assert.Equal(new[] { eventId, "4", "1" }, battlePass.Params);
        // Param1 to Param3 hold the same values as the first three entries of Params.
        Assert.Equal((eventId, "4", "1"), (battlePass.Param1, battlePass.Param2, battlePass.Param3));
        // Three rewards: the two pool rows plus the extra item.
        Assert.Equal(3, battlePass.Rewards.Count);
        var arena = Assert.Single(messages, x => x.Sender == InboxMessageSenderType.Arena);
        // The null stays as a null entry in Params, and the rank and pool id follow it in that
        // order.
        Assert.Equal(new[] { "first", "second", null, "5", "arenaPool" }, arena.Params);
        // The arena message carries its pool id in Params, not as reward rows.
        Assert.Null(arena.Rewards);
        // The lock message reaches every account, with the unlock lag in whole hours.
        Assert.Contains(messages, x => x.Sender == InboxMessageSenderType.RewardsSender && x.TitleLocId == "Inbox_rewards_distribution_lock_started_title");
        var otherAccount = await program.NewAccount();
        // GetInboxMessages is a different method from GetAccountInboxMessages, and it still lists
        // the lock message for an account that did not exist when the message was sent.
        Assert.Contains(await inbox.GetInboxMessages(otherAccount), x => x.Sender == InboxMessageSenderType.RewardsSender);

        // Each tier pool row rolls once, the extra reward comes as an item.
        await inbox.ClaimInboxMessages(accountId, new List<int> { battlePass.Id, arena.Id });
        // Gem 2 is the extra item and Gold 6 is two tier-pool rows of 3 each; the arena message
        // adds nothing to either item.
        Assert.Equal((2m, 6m), (await program.Quantity(accountId, "Gem"), await program.Quantity(accountId, "Gold")));
    }

    /// <summary>
    /// Covers mission-event progress with a parent and a game-mode limit, collecting rewards and
    /// the final reward once each, battle-pass daily missions for free and premium players, and
    /// joining challenge events.
    /// </summary>
    [Fact]
    public async Task MissionScoresProgressMissionEventsAndDailyMissionsAndRewardsAreCollectedOnce()
    {
        // The columns run from mission identity and target through sort and parent to the ResXX
        // filters; the last-but-one column, ResGameModeID, limits which game mode counts.
        const string missionHeader = "CategoryID,MissionID,MissionTypeID,Target,TargetReachType,SortIndex,ParentMissionID,RewardPoolID,ResChType,ResChRaceID,ResChNFTOnly,ResWpType,ResWpClass,ResWpCollectionID,ResGameModeID,ResEventType";
        // Four event ids: two mission events, one battle pass and one challenge event.
        string me = LiveSeed.Id("me-"), meHigh = LiveSeed.Id("meh-"), bp = LiveSeed.Id("bp-"), challenge = LiveSeed.Id("ch-");
        // m1 sums kills up to 3; m2 takes its highest single kill score with target 1, has m1 as
        // parent and counts only in the arena mode; d1 and d2 form the daily category.
        var version = await program.AddTables(LiveSeed.Items("Gold", "Gem"),
            LiveSeed.RewardPools(("missionPool", "Gold", 7), ("finalPool", "Gem", 9), ("dailyPool", "Gem", 1)),
            LiveSeed.Table(Mission.Data.TableName, missionHeader,
                "meCat,m1,ingame_kill,3,sum,1,,missionPool,,,,,,,,",
                "meCat,m2,ingame_kill,1,highest,2,m1,missionPool,,,,,,,arena,",
                "bpCat,d1,ingame_kill,2,sum,1,,dailyPool,,,,,,,,",
                "bpCat,d2,ingame_win_match,1,sum,1,,dailyPool,,,,,,,,"),
            LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader,
                LiveSeed.Event("MissionEvent", me), LiveSeed.Event("MissionEvent", meHigh, minCareer: 1000),
                LiveSeed.Event("BattlePass", bp), LiveSeed.Event("ChallengeEvent", challenge)));
        // Only this event gets a final reward pool, finalPool, which grants 9 Gem.
        await program.SetEventSetups(version, me, ("event_missions_missionCategory", "meCat"), ("event_missions_finalRewardPoolID", "finalPool"));
        // meHigh uses the same category but needs 1000 career XP, so a fresh account sees only me,
        // as the check on GetMissionEvents shows.
        await program.SetEventSetups(version, meHigh, ("event_missions_missionCategory", "meCat"));
        // The battle pass picks its daily missions from bpCat, 2 per day, of which 1 counts for a
        // free player.
        await program.SetEventSetups(version, bp, ("event_battlepass_quests_dailymissions_missionCategoryID", "bpCat"),
            ("event_battlepass_quests_dailymissions_count", "2"), ("event_battlepass_quests_dailymissions_count_free", "1"), ("event_battlepass_token_energy_max", "10"));
        var accountId = await program.NewAccount();
        var premium = await program.NewAccount();
        // The second account gets a BattlePass row with PremiumFlag 4 for this event; the first
        // has none.
        await program.WithGame(db => { db.BattlePass.Add(new BattlePass { AccountId = premium, EventId = bp, PremiumFlag = 4 }); return db.SaveChangesAsync(); });

        using var scope = await program.GameScope(version);
        var missions = scope.Service<MissionService>();
        var events = scope.Service<GameEventService>();
        // Builds match parameters for a game mode with one score per mission type.
        MissionParameters Score(string gameMode, params (string Type, int Score)[] scores)
        {
            var parameters = new MissionParameters { GameModeID = gameMode };
            foreach (var (type, score) in scores) parameters.AddScore(type, score);
            return parameters;
        }
        // Reduces the listed event missions to a MissionID-to-score map so that whole states can
        // be compared.
        async Task<Dictionary<string, int>> EventMissions(string acc) =>
            (await missions.GetMissionEventMissions(acc)).ToDictionary(x => x.MissionID, x => x.Score);
        var collect = (string mission) => events.CollectMissionEventMissionReward(accountId, new() { EventId = me, MissionId = mission });
        var final = () => events.CollectMissionEventFinalReward(accountId, new() { EventId = me });

        // m2 asks for the arena mode and waits for its parent m1 to be rewarded.
        await missions.AddMissionScore(accountId, "ingame_kill", 2);
        // Two kills without a game mode give m1 2 of its 3; m2 is not listed yet.
        Assert.Equal(new Dictionary<string, int> { ["m1"] = 2 }, await EventMissions(accountId));
        await missions.AddMissionScore(accountId, Score("arena", ("ingame_kill", 2)));
        // Two arena kills raise m1 by summing, 2 + 2 = 4, while m2 is now listed but stays at 0
        // because its parent has not been rewarded.
        Assert.Equal(new Dictionary<string, int> { ["m1"] = 4, ["m2"] = 0 }, await EventMissions(accountId));
        Assert.Equal(me, Assert.Single(await missions.GetMissionEvents(accountId)).EventId);
        // The final reward waits until every mission of the event has been rewarded.
        Assert.Equal("SR_MissionEvent_NotAllMissionRewarded", (await final()).ErrorCode);
        // m2 cannot be collected at a score of 0 against a target of 1.
        Assert.True((await collect("m2")).IsError());
        Assert.False((await collect("m1")).IsError());
        // A second collect of m1 is refused.
        Assert.True((await collect("m1")).IsError());
        Assert.Equal(7m, await program.Quantity(accountId, "Gold"));
        // Now that m1 is rewarded, arena kills count for m2 (highest score 2), and m1 stays at 4.
        await missions.AddMissionScore(accountId, Score("arena", ("ingame_kill", 2)));
        Assert.Equal(new Dictionary<string, int> { ["m1"] = 4, ["m2"] = 2 }, await EventMissions(accountId));
        Assert.False((await collect("m2")).IsError());
        // Collecting m2 as well completes the event, so the final reward is granted and marked
        // IsRewarded.
        var finalReward = await final();
        Assert.True(finalReward.MissionEvent.IsRewarded);
        Assert.Equal("SR_MissionEvent_FinalRewardAlreadyRewarded", (await final()).ErrorCode);
        // Gold 14 is missionPool twice, 7 + 7, and Gem 9 is finalPool.
        Assert.Equal((14m, 9m), (await program.Quantity(accountId, "Gold"), await program.Quantity(accountId, "Gem")));

        // Battle-pass daily missions: the day's two missions, of which a player without a
        // premium pass progresses only the first.
        var daily = Assert.Single(await missions.GetBattlePassDailyMissions(), x => x.EventId == bp);
        // Both bpCat missions are chosen, matching the count of 2.
        Assert.Equal(new[] { "d1", "d2" }, daily.MissionIds.Order());
        await missions.AddMissionScore(premium, Score(null, ("ingame_kill", 2), ("ingame_win_match", 1)));
        // The premium account gets progress on both missions from one match with two kills and a
        // win.
        Assert.Equal(2, (await missions.GetUserBattlePassDailyMissions(premium)).Count(x => x.Score > 0));
        await missions.AddMissionScore(accountId, Score(null, ("ingame_kill", 2), ("ingame_win_match", 1)));
        // The same match gives the free account progress on only one mission, matching the free
        // count of 1.
        var freeDaily = Assert.Single(await missions.GetUserBattlePassDailyMissions(accountId));
        // That mission is the first of the day's list.
        Assert.Equal(daily.MissionIds[0], freeDaily.MissionID);

        // Challenge events are joined once.
        Assert.Equal(challenge, Assert.Single(await missions.GetActualChallengeEventDatas()).EventID);
        // The first join succeeds and the repeat is refused.
        Assert.False((await events.JoinChallengeEvent(accountId, new() { EventId = challenge })).IsError());
        Assert.True((await events.JoinChallengeEvent(accountId, new() { EventId = challenge })).IsError());
        // A joined event starts with a score of 0.
        Assert.Equal(0, (await missions.GetChallengeEvent(accountId, challenge)).Score);
    }

    /// <summary>
    /// Joins a challenge event, plays one match with a character, and checks that the challenge
    /// score and the character's mastery mission both move.
    /// </summary>
    [Fact]
    public async Task MatchScoresAdvanceJoinedChallengeEventsAndTheCharactersMasteryMissions()
    {
        // The character id is random, so mastery rows from other tests never match it.
        string challenge = LiveSeed.Id("ch-"), characterId = LiveSeed.Id("char-");
        var version = await program.AddTables(
            LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader, LiveSeed.Event("ChallengeEvent", challenge)),
            LiveSeed.Table(Characters.Masteries.TableName, "CharacterType,Level,MissionID,LevelReq", "chA,1,k1,1"),
            LiveSeed.Table(Mission.Data.TableName, "CategoryID,MissionID,MissionTypeID,Target,TargetReachType,SortIndex,ParentMissionID,RewardPoolID,ResChType,ResChRaceID,ResChNFTOnly,ResWpType,ResWpClass,ResWpCollectionID,ResGameModeID,ResEventType",
                "mastery,k1,ingame_kill,5,sum,1,,,,,,,,,,"));
        var accountId = await program.NewAccount();
        using var scope = await program.GameScope(version);
        var missions = scope.Service<MissionService>();
        // The event is joined before the match is scored, which is the case this test covers.
        Assert.False((await scope.Service<GameEventService>().JoinChallengeEvent(accountId, new() { EventId = challenge })).IsError());

        // NFTCharacter.Id keys the mastery mission rows that are read back below; CharacterInfo.ID
        // "chA" matches the mastery table row that names k1.
        var match = new MissionParameters { NFTCharacter = new() { Id = characterId, Level = 1 }, CharacterInfo = new() { ID = "chA" } };
        match.AddScore("ingame_win_match", 1);
        match.AddScore("ingame_kill", 3);
        await missions.AddMissionScore(accountId, match);
        // The challenge score is 1, equal to the single win and not the 3 kills.
        Assert.Equal(1, (await missions.GetChallengeEvent(accountId, challenge)).Score);
        // k1 records the 3 kills against its target of 5.
        Assert.Equal(3, Assert.Single(await missions.GetCharacterMasteryMissions(accountId, characterId)).Score);
    }

    /// <summary>
    /// Sets mastery mission scores directly and checks that claiming the badge raises the mastery
    /// level only once every mission of the current level meets its target.
    /// </summary>
    [Fact]
    public async Task MasteryBadgeRaisesTheLevelOnlyWhenEveryMissionOfTheLevelIsDone()
    {
        // chA level 1 needs k1 (5 kills) and k2 (2 wins); level 2 holds k3; chB's row only has to
        // be ignored.
        var version = await program.AddTables(
            LiveSeed.Table(Characters.Masteries.TableName, "CharacterType,Level,MissionID,LevelReq", "chA,1,k1,1", "chA,1,k2,1", "chA,2,k3,5", "chB,1,k4,1"),
            LiveSeed.Table(Mission.Data.TableName, "CategoryID,MissionID,MissionTypeID,Target,TargetReachType,SortIndex,ParentMissionID,RewardPoolID,ResChType,ResChRaceID,ResChNFTOnly,ResWpType,ResWpClass,ResWpCollectionID,ResGameModeID,ResEventType",
                "mastery,k1,ingame_kill,5,sum,1,,,,,,,,,,", "mastery,k2,ingame_win_match,2,sum,1,,,,,,,,,,", "mastery,k3,ingame_kill,9,sum,1,,,,,,,,,,",
                "mastery,k4,ingame_kill,1,sum,1,,,,,,,,,,"));
        var accountId = await program.NewAccount();
        var characterId = LiveSeed.Id("char-");
        using var scope = await program.GameScope(version);
        var missions = scope.Service<MissionService>();

        (await missions.GetOrCreateCharacterMasteryMission(accountId, characterId, "k1")).Score = 5;
        (await missions.GetOrCreateCharacterMasteryMission(accountId, characterId, "k2")).Score = 1;
        // The scores set on the returned mission rows are saved through the scope's GameContext
        // before the claim reads them.
        await scope.Service<GameContext>().SaveChangesAsync();
        // k1 is at 5 of 5 but k2 is at 1 of 2, so the claim is refused.
        Assert.Equal("SR_DataOrServiceError", (await missions.ClaimMasteryBadge(accountId, characterId)).ErrorCode);
        // The refused claim still leaves one mastery row for the account, at level 1.
        Assert.Equal(1, Assert.Single(await missions.GetCharacterMasteries(accountId)).MasteryLevel);

        (await missions.GetOrCreateCharacterMasteryMission(accountId, characterId, "k2")).Score = 2;
        // With k2 now at 2 of 2, both level-1 missions meet their targets.
        await scope.Service<GameContext>().SaveChangesAsync();
        var claimed = await missions.ClaimMasteryBadge(accountId, characterId);
        // The claim's response carries the new level, and the stored mastery row agrees with it.
        Assert.Equal(2, claimed.CharacterMastery.MasteryLevel);
        Assert.Equal(2, Assert.Single(await missions.GetCharacterMasteries(accountId)).MasteryLevel);
        // Only k1 and k2 rows were ever created for this character, so those two are what is
        // listed after the level rises.
        var listed = await missions.GetCharacterMasteryMissions(accountId, new List<VerkoSdk.VerkoClient.NFTCharacterData> { new() { Id = characterId } });
        Assert.Equal(new[] { "k1", "k2" }, listed.Select(x => x.MissionID).Order());
    }
}
