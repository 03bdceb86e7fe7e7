/*
 * Drives GameEventService end to end against seeded game data. Each test writes calendar, pool and
 * price tables through the fixture and attaches event setup keys to the resulting version. It then
 * creates accounts with starting items and opens a game scope on that version to call the service.
 * Balances are read back through the fixture after each step, so every asserted quantity is a
 * starting amount plus or minus the pool and price rows seeded in that test. The battle-pass seed
 * is shared by two tests; the others seed their own events.
 */
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Dto.SessionInfo;
using Common.Dto.Store;
using Common.Services;
using Microsoft.EntityFrameworkCore;
using WelsaLor.Data;

namespace WelsaLor.Tests;

[Collection("Program")]
public class GameEventTests
{
    /// <summary>
    /// Column list of the mission table. The daily row below fills it by position: category
    /// bpDaily, mission d1, type ingame_kill, target 2, reach type sum, sort 1, reward pool
    /// dailyPool, and every other column empty.
    /// </summary>
    private const string MissionHeader = "CategoryID,MissionID,MissionTypeID,Target,TargetReachType,SortIndex,ParentMissionID,RewardPoolID,ResChType,ResChRaceID,ResChNFTOnly,ResWpType,ResWpClass,ResWpCollectionID,ResGameModeID,ResEventType";
    private readonly ProgramFixture program;

    public GameEventTests(ProgramFixture program) => this.program = program;

    /// <summary>A battle pass running now (or ended) with two free tiers, one paid tier, a bonus reward and one daily mission.</summary>
    private async Task<(string Version, string EventId)> SeedBattlePass(double endHours = 24)
    {
        var eventId = LiveSeed.Id("bp-");
        // Free tiers t1 at 10 tokens and t2 at 20 both pay tierPool, one Gem; the only paid tier,
        // t1 at 10, pays paidPool, two Gold. A skip costs 10 Gold and premium 20 Gold, which are
        // the amounts the later balance checks subtract.
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold", "BattlePassToken"),
            LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader, LiveSeed.Event("BattlePass", eventId, endHours: endHours)),
            LiveSeed.Table(BattlePassPool.TableName, "PoolID,PassType,TierID,TotalTokens,RewardPoolID",
                "bpPool,Free,t1,10,tierPool", "bpPool,Free,t2,20,tierPool", "bpPool,Paid,t1,10,paidPool"),
            LiveSeed.RewardPools(("tierPool", "Gem", 1), ("paidPool", "Gold", 2), ("dailyPool", "Gem", 100)),
            LiveSeed.PricePools(("skipPrice", "Gold", 10), ("premiumPrice", "Gold", 20)),
            LiveSeed.Table(Mission.Data.TableName, MissionHeader, "bpDaily,d1,ingame_kill,2,sum,1,,dailyPool,,,,,,,,"));
        // Energy max 10 is what a fresh view reports as TokenEnergy. The bonus Gem needs 5 tokens
        // beyond the last free tier. Both purchase price ids use premiumPrice, and one mission
        // from category bpDaily is handed out per day.
        await program.SetEventSetups(version, eventId, ("event_battlepass_token_energy_max", "10"), ("event_battlepass_rewardPoolID", "bpPool"),
            ("event_battlepass_bonusRewardID", "Gem"), ("event_battlepass_bonusRewardTokenRequired", "5"), ("event_battlepass_tierSkipPriceID", "skipPrice"),
            ("event_battlepass_purchasePriceID1", "premiumPrice"), ("event_battlepass_purchasePriceID2", "premiumPrice"), ("event_battlepass_isMainEvent", "true"),
            ("event_battlepass_quests_dailymissions_missionCategoryID", "bpDaily"), ("event_battlepass_quests_dailymissions_count", "1"));
        return (version, eventId);
    }

    [Fact]
    public async Task BattlePassTiersAreCollectedSkippedConvertedAndBoughtThroughTheStore()
    {
        var (version, eventId) = await SeedBattlePass();
        // The 12 tokens sit in the inventory as an item, so the pass itself starts at zero until
        // they are converted.
        var accountId = await program.NewAccount(("Gold", 100), ("BattlePassToken", 12));
        using var scope = await program.GameScope(version);
        var events = scope.Service<GameEventService>();
        Task<decimal> Has(string item) => program.Quantity(accountId, item);

        var view = Assert.Single(await events.GetActualBattlePassCloudDatas(accountId));
        // TokenEnergy mirrors the energy max setup; TokenCollected is 0 because inventory tokens
        // are not counted yet.
        Assert.Equal((eventId, 10, 0), (view.EventId, view.TokenEnergy, view.TokenCollected));
        Assert.Equal(eventId, (await events.GetMainBattlePassEvent()).EventID);
        Assert.Equal("SR_BattlePassNotEnoughTokensToCollect", (await events.CollectBattlePassTier(accountId, eventId, "t1", "Free")).ErrorCode);

        // A tier is skipped only by a player who has reached it.
        Assert.Equal("SR_BattlePassNotEnoughTokensToCollect", (await events.SkipBattlePassTier(accountId, new() { EventID = eventId, TierID = "t1", Platform = "Android" })).ErrorCode);

        // Tokens in the inventory are burnt into the pass.
        var converted = await events.ConvertBattlePassItem(accountId);
        // The whole stack of 12 moves into the pass. t1 (10) is then reached and t2 (20) is not.
        Assert.Equal(12, converted.BattlePassCloudData.TokenCollected);
        Assert.Equal(0m, await Has("BattlePassToken"));
        Assert.True(await events.IsBattlePassTierReached(accountId, eventId, "t1"));
        Assert.False(await events.IsBattlePassTierReached(accountId, eventId, "t2"));

        // The first collect pays tierPool, so Gem goes from 0 to 1. A repeat is refused, and the
        // paid tier stays closed until premium is bought.
        Assert.False((await events.CollectBattlePassTier(accountId, eventId, "t1", "Free")).IsError());
        Assert.Equal("SR_BattlePassAlreadyCollected", (await events.CollectBattlePassTier(accountId, eventId, "t1", "Free")).ErrorCode);
        Assert.Equal("SR_BattlePassNotPremium", (await events.CollectBattlePassTier(accountId, eventId, "t1", "Paid")).ErrorCode);
        Assert.Equal(1m, await Has("Gem"));

        // Skipping t1 pays the skip price and lifts the tokens to the next tier.
        var skipped = await events.SkipBattlePassTier(accountId, new() { EventID = eventId, TierID = "t1", Platform = "Android" });
        // Skipping t1 raises 12 tokens to 20, t2's TotalTokens, and costs skipPrice: 100 − 10 = 90
        // Gold.
        Assert.Equal(20, skipped.BattlePass.TokenCollected);
        Assert.Equal(90m, await Has("Gold"));

        // The extra reward needs the bonus tokens above the last free tier.
        Assert.Equal("SR_BattlePassNotEnoughTokensToCollect", (await events.CollectBattlePassExtraReward(accountId, eventId)).ErrorCode);
        // At 20 tokens nothing lies beyond the last free tier (20), and the bonus needs 5. Editing
        // the token item to 6 and converting again gives 26 tokens, 6 beyond the tier.
        var db = scope.Service<GameContext>();
        (await db.AccountItems.SingleAsync(x => x.AccountId == accountId && x.ItemId == "BattlePassToken")).Quantity = 6;
        await db.SaveChangesAsync();
        await events.ConvertBattlePassItem(accountId);
        // Collecting spends 5 of the 6 extra tokens. The 1 left is short of 5, so the next collect
        // is refused. Gem is now 1 from t1 plus 1 from the bonus.
        Assert.Equal(5, (await events.CollectBattlePassExtraReward(accountId, eventId)).BattlePass.ExtraTokenUsed);
        Assert.True((await events.CollectBattlePassExtraReward(accountId, eventId)).IsError());
        Assert.Equal(2m, await Has("Gem"));

        // Buying the paid pass from a price pool opens its tiers.
        var bought = await events.BuyBattlePassPremiumByType(accountId, new() { EventID = eventId, PassType = "Paid", Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1");
        // The PassType path with an empty PriceDto pays from the premiumPrice pool and reports
        // flag 4. The receipt-based BuyType path further down reports 1.
        Assert.Equal(4, bought.BattlePass.PremiumFlag);
        Assert.Equal("SR_BattlePassAlreadyPremium", (await events.BuyBattlePassPremiumByType(accountId, new() { EventID = eventId, PassType = "Paid", Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1")).ErrorCode);
        Assert.False((await events.CollectBattlePassTier(accountId, eventId, "t1", "Paid")).IsError());
        // 90 − 20 for premium + 2 from paidPool on the paid t1 = 72 Gold.
        Assert.Equal(72m, await Has("Gold"));
        Assert.Equal(eventId, await program.WithGame(db => db.PlayerAccounts.Where(x => x.AccountId == accountId).Select(x => x.LastPremiumBattlePassId).SingleAsync()));

        // The old premium purchase with a receipt stays refused while the store answers unpaid.
        var receiptBuyer = await program.NewAccount(("Gold", 100));
        // A receipt sends the purchase to store validation, which refuses it, so no Gold is taken
        // and no premium is set.
        var refused = await events.BuyBattlePassPremium(receiptBuyer, new() { EventID = eventId, BuyType = 1, Price = new PriceDto { Receipt = "receipt-" + receiptBuyer } }, EnumPlatform.Android, "127.0.0.1");
        Assert.Equal("SR_Store_ReceiptInvalid", refused.ErrorCode);
        Assert.False((await events.GetUserBattlePass(receiptBuyer, eventId)).IsPremiumPassOld());
        // Without a receipt the same BuyType 1 request pays from the price pool: flag 1, and 100 −
        // 20 = 80 Gold.
        Assert.Equal(1, (await events.BuyBattlePassPremium(receiptBuyer, new() { EventID = eventId, BuyType = 1, Price = new PriceDto() }, EnumPlatform.Android, "127.0.0.1")).BattlePass.PremiumFlag);
        Assert.Equal(80m, await program.Quantity(receiptBuyer, "Gold"));

        // The day's mission reward is collected once, after the mission is done.
        var missions = scope.Service<MissionService>();
        var request = new Common.Dto.CollectBattlePassDailyMissionRewardRequest { EventId = eventId, MissionId = "d1" };
        // Before any score the mission is unfinished, so its reward is refused.
        Assert.True((await events.CollectBattlePassDailyMissionReward(accountId, request)).IsError());
        // Two kills meet the target of 2 under the sum reach type.
        await missions.AddMissionScore(accountId, "ingame_kill", 2);
        Assert.True((await events.CollectBattlePassDailyMissionReward(accountId, request)).DailyMission.IsRewarded);
        Assert.True((await events.CollectBattlePassDailyMissionReward(accountId, request)).IsError());
        // 2 Gem from tiers and bonus + 100 from dailyPool = 102.
        Assert.Equal(102m, await Has("Gem"));
    }

    [Fact]
    public async Task EndedBattlePassSendsOneReminderWithTheUnclaimedTiersAndBonus()
    {
        // A negative endHours seeds the pass as already ended, the state in which unclaimed
        // rewards are reported.
        var (version, eventId) = await SeedBattlePass(endHours: -1);
        var accountId = await program.NewAccount();
        var unfinished = await program.NewAccount();
        await program.WithGame(db =>
        {
            // 27 tokens with t1 collected reaches t2 (20) uncollected, and 27 − 20 = 7 meets the
            // bonus's 5.
            db.BattlePass.Add(new BattlePass { AccountId = accountId, EventId = eventId, TokenCollected = 27, CollectedFreeTiers = "t1" });
            // 17 tokens is short of t2's 20, so neither t2 nor the bonus is due.
            db.BattlePass.Add(new BattlePass { AccountId = unfinished, EventId = eventId, TokenCollected = 17, CollectedFreeTiers = "t1" });
            return db.SaveChangesAsync();
        });
        using var scope = await program.GameScope(version);
        var events = scope.Service<GameEventService>();

        // Called twice; a single message per account shows the second run skips accounts whose
        // RewardMessageSent is already set.
        await events.SendBattlePassNotClaimedRewardMessage();
        await events.SendBattlePassNotClaimedRewardMessage();

        var message = Assert.Single(await program.WithGame(db => db.InboxMessages.Include(x => x.InboxMessageRewards)
            .Where(x => Enumerable.Contains(x.AccountIds, accountId)).ToListAsync()));
        Assert.Equal(new[] { eventId, "2", "0" }, message.Params);
        // One pool reward row for uncollected t2 (tierPool, no item id) and one item row for the
        // bonus Gem of 1. The rows are ordered by item id, so the empty id comes first.
        Assert.Equal(new[] { ("", "tierPool", 0), ("Gem", "", 1) },
            message.InboxMessageRewards.Select(x => (x.ItemId ?? "", x.RewardPoolId ?? "", x.Amount)).OrderBy(x => x.Item1).ToArray());
        Assert.True(await program.WithGame(db => db.BattlePass.Where(x => x.AccountId == accountId).Select(x => x.RewardMessageSent).SingleAsync()));
        // The bonus counts from the last tier, which a player at 17 of 20 tokens has not reached.
        Assert.Empty(Assert.Single(await program.WithGame(db => db.InboxMessages.Include(x => x.InboxMessageRewards)
            .Where(x => Enumerable.Contains(x.AccountIds, unfinished)).ToListAsync())).InboxMessageRewards);
    }

    [Fact]
    public async Task GameModeDailyVideoDailyLoginForgeAndBorrowingEventsPayAndRewardOnce()
    {
        // One event of each kind, each with its own id.
        string gameMode = LiveSeed.Id("gm-"), video = LiveSeed.Id("dv-"), login = LiveSeed.Id("dl-"), forge = LiveSeed.Id("wf-"), borrow = LiveSeed.Id("br-");
        var version = await program.AddTables(LiveSeed.Items("Gem", "Gold", "Shard"),
            LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader, LiveSeed.Event("GameMode", gameMode, periodHour: 1000), LiveSeed.Event("DailyVideo", video),
                LiveSeed.Event("DailyLogin", login), LiveSeed.Event("WeaponForge", forge), LiveSeed.Event("Borrowing", borrow)),
            LiveSeed.RewardPools(("newModePool", "Gem", 1), ("video1", "Gem", 10), ("video2", "Gem", 20), ("loginFree", "Gem", 100), ("loginPaid", "Gem", 1000)),
            LiveSeed.PricePools(("paidTier", "Gold", 30), ("borrow1", "Gold", 5), ("borrow2", "Gold", 10)),
            LiveSeed.Table(DailyVideoEventData.TableName, "PoolID,Index,RewardID", "videoPool,1,video1", "videoPool,2,video2"),
            LiveSeed.Table(DailyLoginEventData.TableName, "PoolID,Index,Type,RewardID", "loginPool,1,Free,loginFree", "loginPool,1,Paid,loginPaid"));
        // The shard cap is 5, with 3 shards for a win, 2 for a draw and 1 for a loss, all paid as
        // the Shard item.
        await program.SetEventSetups(version, gameMode, ("event_gamemode_newEventRewardID", "newModePool"), ("event_gamemode_shardEventMaxShards", "5"),
            ("event_gamemode_shardEventItemID", "Shard"), ("event_gamemode_shardEventShardsForLose", "1"), ("event_gamemode_shardEventShardsForWin", "3"), ("event_gamemode_shardEventShardsForDraw", "2"));
        await program.SetEventSetups(version, video, ("event_dailyvideo_rewardPoolID", "videoPool"));
        await program.SetEventSetups(version, login, ("event_dailylogin_paidTierPricePoolID", "paidTier"), ("event_dailylogin_rewardPoolID", "loginPool"));
        // Borrow prices rise from 5 to 10 Gold. The daily limit of 2 means the third price is
        // never reached here.
        await program.SetEventSetups(version, borrow, ("event_borrowing_price", "borrow1"), ("event_borrowing_price2", "borrow2"), ("event_borrowing_price3", "borrow2"), ("event_borrowing_dailyLimit", "2"));
        var accountId = await program.NewAccount(("Gold", 100));
        using var scope = await program.GameScope(version);
        var events = scope.Service<GameEventService>();
        Task<decimal> Has(string item) => program.Quantity(accountId, item);

        // Game mode: the new-event reward once per period, shards per result up to the cap.
        Assert.False((await events.CollectNewGameModeEventReward(accountId, gameMode)).IsError());
        Assert.Equal("SR_CollectNewEventRewardAlreadyRewarded", (await events.CollectNewGameModeEventReward(accountId, gameMode)).ErrorCode);
        // The same winning result is reused for every shard call.
        var game = new GameSessionInfoDto.PlayerIngameInfo { PlayerTeam = new() { MatchResult = MatchResult.Win } };
        // First win pays 3. The second is capped at 5 − 3 = 2, and once the cap is reached the
        // call returns null.
        var shards = await events.AddGameModeEventExtraReward(accountId, gameMode, game);
        Assert.Equal(("Shard", 3m), (shards.ItemId, shards.Quantity));
        Assert.Equal(2m, (await events.AddGameModeEventExtraReward(accountId, gameMode, game)).Quantity);
        Assert.Null(await events.AddGameModeEventExtraReward(accountId, gameMode, game));
        Assert.Equal(5, Assert.Single(await events.GetGameModeEvents(accountId)).ShardsCollected);

        // Daily video: each collect pays the next index until the pool runs out.
        Assert.Equal(2, (await events.CollectDailyVideoReward(accountId, video)).DailyVideoCloudData.ActualIndex);
        Assert.Equal(2, (await events.GetActualDailyVideo(accountId)).ActualIndex);
        await events.CollectDailyVideoReward(accountId, video);
        // The pool has no third index, so a third collect finds no event to pay.
        Assert.Equal("SR_DailyVideoEventNotFound", (await events.CollectDailyVideoReward(accountId, video)).ErrorCode);
        // 1 from the new-mode reward + 10 + 20 from the two videos = 31 Gem.
        Assert.Equal(31m, await Has("Gem"));

        // Daily login: a new day advances the day; each reward once; the paid tier is bought once.
        Assert.Equal(1, Assert.Single(await events.GetActualDailyLoginCloudDatas(accountId)).ActualDay);
        // Day 2 is not reached yet, so only day 1 can be collected.
        Assert.Equal("SR_CollectDailyLoginNotCollectable", (await events.CollectDailyLoginReward(accountId, login, 2, false)).ErrorCode);
        Assert.False((await events.CollectDailyLoginReward(accountId, login, 1, false)).IsError());
        Assert.Equal("SR_CollectDailyLoginRewardAlreadyCollected", (await events.CollectDailyLoginReward(accountId, login, 1, false)).ErrorCode);
        // The free day-1 reward adds 100: 31 + 100 = 131.
        Assert.Equal(131m, await Has("Gem"));
        // The paid reward stays closed until the paid tier is bought.
        Assert.Equal("SR_CollectDailyLoginNotCollectable", (await events.CollectDailyLoginReward(accountId, login, 1, true)).ErrorCode);
        // Buying costs paidTier's 30 Gold; a second purchase is refused.
        Assert.True((await events.BuyDailyLoginPaidTier(accountId, login)).DailyLoginCloudData.IsPaid);
        Assert.Equal("SR_DailyLoginAlreadyBought", (await events.BuyDailyLoginPaidTier(accountId, login)).ErrorCode);
        Assert.Equal("1", (await events.CollectDailyLoginReward(accountId, login, 1, true)).DailyLoginCloudData.CollectedPaidRewards);
        // 131 + 1000 from loginPaid = 1131 Gem, and 100 − 30 = 70 Gold.
        Assert.Equal((1131m, 70m), (await Has("Gem"), await Has("Gold")));
        // The tracked row is edited in place to a last login one day back at day 6; no SaveChanges
        // is called here.
        var dailyLogin = await scope.Service<GameContext>().DailyLoginEvents.SingleAsync(x => x.AccountId == accountId);
        (dailyLogin.LastLoginDate, dailyLogin.ActualDay) = (DateTime.UtcNow.AddDays(-1), 6);
        // At day 6 completion is still refused. AddDailyLogin sees the earlier date, advances to
        // day 7 and then allows completion; the stored 7 is read back below.
        Assert.Equal("SR_CompleteDailyLoginNotCollectableYet", (await events.CompleteDailyLogin(accountId, login)).ErrorCode);
        await events.AddDailyLogin(accountId);
        Assert.True((await events.CompleteDailyLogin(accountId, login)).DailyLoginCloudData.IsCompleted);
        Assert.Equal(7, await program.WithGame(db => db.DailyLoginEvents.Where(x => x.AccountId == accountId).Select(x => x.ActualDay).SingleAsync()));

        // Weapon forge: only a video forge is stored, once a day.
        Assert.Equal(forge, Assert.Single(await events.GetActualWeaponForgeEvents(accountId)).EventID);
        // A non-video forge returns DateTime.MinValue and leaves no record, as the empty list read
        // through the main service shows.
        using (var request = await program.GameScope(version))
            Assert.Equal(DateTime.MinValue, (await request.Service<GameEventService>().SetWeaponForge(accountId, forge, false)).LastForgeDate);
        Assert.Empty(events.GetActualWeaponForges(accountId));
        // A video forge stores its date, and a second one on the same day returns that same date
        // with still one record.
        var forged = (await events.SetWeaponForge(accountId, forge, true)).LastForgeDate;
        Assert.Equal(forged, (await events.SetWeaponForge(accountId, forge, true)).LastForgeDate);
        Assert.Single(events.GetActualWeaponForges(accountId));

        // Borrowing: rising prices up to the daily limit; a rollback refunds the last price.
        var borrowEvent = await events.GetBorrowEvent(borrow);
        // BorrowCharacter takes the event row and its setups, both fetched here first.
        var setups = (await scope.Service<Common.Abstraction.Services.IGameDataService>().GetEventSetups(borrow)).Data;
        // The first borrow pays borrow1 (5 Gold), the second borrow2 (10 Gold), and a third hits
        // the limit of 2: 70 − 5 − 10 = 55.
        Assert.Equal(1, (await events.BorrowCharacter(accountId, borrowEvent, setups)).BorrowingEvent.BorrowCount);
        Assert.Equal(2, (await events.BorrowCharacter(accountId, borrowEvent, setups)).BorrowingEvent.BorrowCount);
        Assert.Equal("SR_BorrowCharacterDailyLimitReached", (await events.BorrowCharacter(accountId, borrowEvent, setups)).ErrorCode);
        Assert.Equal(55m, await Has("Gold"));
        // The rollback refunds the last price of 10 (55 + 10 = 65) and lowers the count to 1.
        Assert.False((await events.RollBackBorrow(accountId, borrow)).IsError());
        Assert.Equal((65m, 1), (await Has("Gold"), Assert.Single(await events.GetBorrowingEvents(accountId)).BorrowCount));
    }

    [Fact]
    public async Task EventCalendarAndArenaLoginDataShowOnlyEnabledRunningEvents()
    {
        string running = LiveSeed.Id("ar-"), ended = LiveSeed.Id("ar-"), later = LiveSeed.Id("ar-"), disabled = LiveSeed.Id("ar-");
        // Replace turns the row's true cell to false, which is what keeps the disabled event out
        // of every lookup below.
        var version = await program.AddTables(LiveSeed.Table(EventCalendar.TableName, LiveSeed.EventHeader,
            LiveSeed.Event("ArenaRoyale", running), LiveSeed.Event("ArenaRoyale", ended, -48, -2), LiveSeed.Event("ArenaRoyale", later, 24, 48),
            LiveSeed.Event("ArenaRoyale", disabled).Replace(",true,", ",false,")));
        var accountId = await program.NewAccount();
        var characterId = LiveSeed.Id("char-");
        await program.WithGame(db =>
        {
            // The arena belongs to the running event. Its two battles for one character are dated
            // today and yesterday.
            var arena = AccountArena.CreateArena(accountId, running);
            db.ArenaBattles.AddRange(
                new ArenaBattle { Arena = arena, CharacterId = characterId, BattleId = 1, Date = DateOnly.FromDateTime(DateTime.UtcNow), ChangeTime = DateTime.UtcNow },
                new ArenaBattle { Arena = arena, CharacterId = characterId, BattleId = 1, Date = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-1)), ChangeTime = DateTime.UtcNow });
            return db.SaveChangesAsync();
        });
        using var scope = await program.GameScope(version);
        var events = scope.Service<GameEventService>();

        // Of the four arenas only the running one counts as actual; ended, later and disabled are
        // all left out.
        Assert.Equal(new[] { running }, await events.GetActualEventIds());
        Assert.Equal(new[] { running }, (await events.GetActualEventsByType("ArenaRoyale")).Select(x => x.EventID));
        Assert.Empty(await events.GetActualEventsByType("BattlePass"));
        // The last arena is the ended one, not the later or disabled one.
        Assert.Equal(ended, (await events.GetLastArenaID()).EventID);
        Assert.Null(await events.GetArena(disabled));

        var arenas = await events.GetActualArenaCloudDatas(accountId);
        Assert.Equal(running, Assert.Single(arenas).EventId);
        // The login view returns both battles of the running arena, while the per-character view
        // keeps only today's.
        Assert.Equal(2, (await events.GetArenaBattlesForLogin(arenas)).Count);
        var today = Assert.Single(await events.GetArenaCharacterBattlesForLogin(accountId, new List<VerkoSdk.VerkoClient.NFTCharacterData> { new() { Id = characterId } }));
        Assert.Equal(DateTime.UtcNow.Date, today.Date);
    }
}
