/*
 * Exercises StoreService jobs other than the main resource transaction, against the shared program
 * fixture. Each test writes its own game-data version with Table rows, creates fresh accounts
 * through NewAccount, saves entity rows with Save, and then takes a StoreService from
 * Store(version) inside a scope that the test disposes at its end. Item and event ids carry a
 * fresh Guid fragment, so tests that share the fixture's database, Redis and Verko data never see
 * each other's rows. Results are read back through program.WithGame and through the verko client,
 * whose state the store calls change.
 */
using Common;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Common.Dto.Player;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StackExchange.Redis;
using VerkoSdk;
using VerkoSdk.ApiModels;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// The store's other jobs: reservations, purchase counters, queued rewards, weapons, characters,
/// battle pass, loot boxes, VIP, loadouts and guest crowns.
/// </summary>
public partial class StoreTests
{
    /// <summary>
    /// Builds a purchase-counter row whose count and amount are both count. daysAgo moves both Date
    /// and LastPurchaseDate back by that many days, so daysAgo: 2 puts a row outside today.
    /// </summary>
    private static PlayerPurchases Purchase(string accountId, string item, int count, EnumTransactionType type = EnumTransactionType.ShopDataPurchase, int daysAgo = 0) => new()
    {
        AccountId = accountId, Item = item, PurchasesCount = count, PurchasesAmount = count, OperationType = EnumOperationType.StoreItemPurchase,
        TransactionType = type, Date = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-daysAgo)), LastPurchaseDate = DateTime.UtcNow.AddDays(-daysAgo)
    };

    [Fact]
    public async Task ReservationHoldsAnItemFor300MinutesWithinThePlayerLimitAndTheTotalSupply()
    {
        // A fresh id keeps the Redis sorted set Reserve_<item> free of other tests' holds.
        var item = "Limited" + Guid.NewGuid().ToString("N");
        // Two limits apply here: PurchaseLimit 1 is per player, and TotalSupply 3 is shared by all
        // players.
        var version = await program.AddTables(Table<ShopData>(new { StoreItemID = item, PurchaseLimit = 1, TotalSupply = 3, IsEnabled = true }));
        var a = await NewAccount();
        var b = await NewAccount();
        var c = await NewAccount();
        var buyer = await NewAccount();
        // This one saved purchase counts toward the buyer's own limit and toward the supply. With
        // 1 of 3 sold, there is room for 2 holds.
        await Save(Purchase(buyer, item, 1));
        // A hold older than 300 minutes no longer counts.
        var reserve = program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:RedisItemReserveInt"));
        // A member's score is the Unix time of its hold, in seconds. At 301 minutes back it is
        // past the 300-minute window, so it stays in the set but takes no supply.
        await reserve.SortedSetAddAsync("Reserve_" + item, "expired", DateTimeOffset.UtcNow.AddMinutes(-301).ToUnixTimeSeconds());
        var (scope, store) = await Store(version);
        // Disposing the scope at the end of the test keeps the service and its context alive for
        // every store call below.
        using var _ = scope;

        var hold = await store.AddItemToReservation(a, item);
        Assert.Null(hold.ErrorCode);
        // The expiry should be about 300 minutes from now. The 299 to 301 window absorbs the time
        // the call takes.
        Assert.InRange(hold.ReserveExpirationTime, DateTime.UtcNow.AddMinutes(299), DateTime.UtcNow.AddMinutes(301));
        // A second hold by the same account succeeds. As the set check below shows, it does not
        // add a second member, because the set is keyed by account id.
        Assert.Null((await store.AddItemToReservation(a, item)).ErrorCode);
        Assert.Null((await store.AddItemToReservation(b, item)).ErrorCode);
        // Both sides are ordered because ranks follow scores, and the two new holds may share the
        // same second.
        Assert.Equal(new[] { "expired", a, b }.Order(), (await reserve.SortedSetRangeByRankAsync("Reserve_" + item)).Select(x => (string)x).Order());
        // One sold and two held: the supply of 3 is taken.
        Assert.Equal("SR_Store_MaxPurchaseCount", (await store.AddItemToReservation(c, item)).ErrorCode);
        // The buyer has reached the limit of one per player.
        Assert.Equal("SR_Store_MaxPurchaseCount", (await store.AddItemToReservation(buyer, item)).ErrorCode);
        Assert.Equal("SR_ItemNotFound", (await store.AddItemToReservation(a, "NoSuchItem")).ErrorCode);

        // The second cancel finds nothing left to remove and reports false.
        Assert.True((await store.CancelItemReservation(a, item)).RemovedFromReservation);
        Assert.False((await store.CancelItemReservation(a, item)).RemovedFromReservation);
        // With a's hold gone, 1 sold plus b's hold leaves one of the 3 free, so c now fits.
        Assert.Null((await store.AddItemToReservation(c, item)).ErrorCode);
    }

    [Fact]
    public async Task PurchaseCountsCoverRunningShopItemsAndTheStoreOffersThreeDailyCharacters()
    {
        // An 8-character Guid fragment keeps the ids unique per run while staying short.
        var g = Guid.NewGuid().ToString("N")[..8];
        string supply = "Supply" + g, ended = "Ended" + g, daily = "Daily" + g;
        // supply started yesterday and runs for 7 days. ended ran for 1 day, ten days ago. daily
        // has no supply, only a per-day player limit. The two level rows make level 2 the top
        // level of NFT_Ape_Gold.
        var version = await program.AddTables(
            Table<ShopData>(
                new { StoreItemID = supply, TotalSupply = 10, IsEnabled = true, StartDate = DateTime.UtcNow.AddDays(-1), Duration = 7 },
                new { StoreItemID = ended, TotalSupply = 10, IsEnabled = true, StartDate = DateTime.UtcNow.AddDays(-10), Duration = 1 },
                new { StoreItemID = daily, IsEnabled = true, IsPurchaseLimitDaily = true }),
            Table<Characters.Infos2>(new { ID = "NFT_Ape_Gold", Rarity = "Gold", Species = "Ape" }),
            Table<Characters.LevelsStat>(new { ID = "NFT_Ape_Gold", Level = 1 }, new { ID = "NFT_Ape_Gold", Level = 2 }));
        var a = await NewAccount();
        var b = await NewAccount();
        // supply has shop purchases of 2 and 3 plus a weapon-typed purchase of 5. The expected
        // total of 5 shows the weapon-typed row is left out.
        await Save(Purchase(a, supply, 2), Purchase(b, supply, 3), Purchase(b, supply, 5, EnumTransactionType.WeaponPurchase),
            Purchase(a, ended, 4), Purchase(a, daily, 1), Purchase(a, daily, 6, daysAgo: 2));
        var (scope, store) = await Store(version);
        using var _ = scope;

        // Only supply appears: ended's run is over, and daily has no TotalSupply.
        var total = Assert.Single(await store.GetShopPurchaseCounts());
        Assert.Equal((supply, 5), (total.StoreItemId, total.TotalPurchaseCount));
        // A daily-limited item counts only today's purchases.
        var mine = (await store.GetUserPurchaseCounts(a)).OrderBy(x => x.StoreItemId).Select(x => (x.StoreItemId, x.PurchaseCount)).ToList();
        // ended is missing from the per-user counts too. Ordinal ordering puts "Daily…" before
        // "Supply…", which matches the expected array.
        Assert.Equal(new[] { (daily, 1), (supply, 2) }, mine);

        // Characters below their max level, not lent or borrowed, at most three, the same pick all day.
        VerkoClient.NFTCharacterData Ape(string id, int level = 1) => new()
        {
            Id = id, Level = level,
            Attributes = new() { new() { trait_type = "Rarity Class", value = "Gold" }, new() { trait_type = "Species", value = "Ape" } }
        };
        // c1 to c4 are eligible. max sits at level 2, the table's top level, and lent gets a lend
        // record just below. That leaves four candidates for three offers.
        var candidates = new List<VerkoClient.NFTCharacterData> { Ape("c1"), Ape("c2"), Ape("c3"), Ape("c4"), Ape("max", 2), Ape("lent") };
        candidates[^1].CurrentLendInfo = new VerkoClient.NFTLendedInfo();
        var offers = (await store.GetUserCharactersForStore(candidates)).Select(x => x.Id).ToList();
        Assert.Equal(3, offers.Count);
        // The test does not fix which three are picked, only that all of them come from the
        // eligible four.
        Assert.Subset(new HashSet<string> { "c1", "c2", "c3", "c4" }, offers.ToHashSet());
        // Getting the same list in the same order from the reversed input shows the pick does not
        // depend on input order.
        candidates.Reverse();
        Assert.Equal(offers, (await store.GetUserCharactersForStore(candidates)).Select(x => x.Id));
    }

    [Fact]
    public async Task GetRewardToQueueRollsTheRewardPoolsIntoAPendingReward()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        // Every row has chance 100 and a fixed amount range, so every roll gives a known result.
        var version = await program.AddTables(Table<RewardPool>(
            new { ID = "Pool" + g, RNGMethod = "roll_each", RewardType = "item", RewardID = "Gold" + g, AmountMin = 10, AmountMax = 10, Chance = 100 },
            new { ID = "Pool" + g, RNGMethod = "roll_each", RewardType = "weapon", RewardID = "Wpn" + g, AmountMin = 1, AmountMax = 1, Chance = 100 },
            new { ID = "Pool" + g, RNGMethod = "roll_each", RewardType = "battlePassToken", RewardID = "Bp" + g, AmountMin = 5, AmountMax = 5, Chance = 100 },
            new { ID = "Pool" + g, RNGMethod = "roll_each", RewardType = "vipSubscription", RewardID = "vip", AmountMin = 1, AmountMax = 1, Chance = 100 }));
        var accountId = await NewAccount();
        var (scope, store) = await Store(version);
        using var _ = scope;
        var dto = StoreDto(accountId);
        // The pool is rolled twice here: each amount below is double its row's amount.
        dto.RewardPools.Add(new StoreServiceDto.RewardPool("Pool" + g, 2));
        // Traced for gold: 10 per roll × 2 rolls = 20, then × 1.5 = 30. The weapon (1 → 2) and the
        // battle-pass token (5 → 10) have no multiplier and only double.
        dto.ItemMultipliers.Add(new ItemMultiplier("Gold" + g, 1.5m, true));

        // 60 places the reward time 60 seconds ahead. true marks a guest, and rank 3 comes back as
        // its own "rank, 3" line.
        var reward = (await store.GetRewardToQueue(dto, "Event" + g, 60, true, rank: 3)).Data;

        // The vip row has no line in Rewards; it shows up as AddVipSubscription in the queued DTO
        // below.
        Assert.Equal(new[] { $"Gold{g}, 30", $"Wpn{g}, 2", $"Bp{g}, 10", "rank, 3" }, reward.Rewards);
        Assert.Equal((accountId, "Event" + g, EnumRewardSendStatus.Pending, true), (reward.AccountId, reward.EventId, reward.Status, reward.IsGuestUser));
        // The lower bound of 55 seconds leaves room for clock movement between the call and the
        // assertion.
        Assert.InRange(reward.UtcRewardTime, DateTime.UtcNow.AddSeconds(55), DateTime.UtcNow.AddSeconds(61));
        // The queued transaction carries the rolled rewards, already multiplied, and no pools.
        var queued = JsonConvert.DeserializeObject<StoreServiceDto>(reward.RewardsJson);
        Assert.Empty(queued.RewardPools);
        Assert.Empty(queued.ItemMultipliers);
        Assert.True(queued.AddVipSubscription);
        Assert.Equal(30, queued.ToReward.Items.Single().amount);
        // The weapon keeps level 1 and carries amount 2 from the two rolls.
        Assert.Equal((1, 2m), (queued.ToReward.Weapons.Single().Level, queued.ToReward.Weapons.Single().amount));
    }

    [Fact]
    public async Task WeaponJobsChangeMintAndDismantleWeapons()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        // The XP thresholds 0, 100 and 1000 make level 3 the top level, so XP caps at 1000.
        var version = await program.AddTables(
            Table<Weapon.Levels>(new { Level = 1, XPNeeded = 0 }, new { Level = 2, XPNeeded = 100 }, new { Level = 3, XPNeeded = 1000 }),
            Table<Weapon.Data>(new { ID = "Nft" + g, IsNFT = true, TokenID = "MNT-" + g, NameID = "Nft" + g, ImageName = "nft.png" }, new { ID = "Plain" + g, NameID = "Plain" + g }));
        var accountId = await NewAccount();
        var other = await NewAccount();
        // Every weapon starts at level 2, wear 90 and XP 950. NFT weapons get nonce and index 7,
        // matching the NFT registered on Verko below.
        AccountWeapon MakeWeapon(string owner, string id, EnumNftWeaponStatus status, string token = null) =>
            new() { AccountId = owner, GameDataId = id, Level = 2, Wear = 90, XP = 950, Status = status, TokenId = token, Nonce = token == null ? null : 7, Index = token == null ? null : 7, UtcCreated = DateTime.UtcNow };
        var plain = MakeWeapon(accountId, "Plain" + g, EnumNftWeaponStatus.RegularWeapon);
        var nft = MakeWeapon(accountId, "Nft" + g, EnumNftWeaponStatus.WorkableNft, "DSM-" + g);
        var othersWeapon = MakeWeapon(other, "Plain" + g, EnumNftWeaponStatus.RegularWeapon);
        await Save(plain, nft, othersWeapon);
        // Gives the account the DSM token with nonce 7 on Verko, so the later dismantle has
        // something to burn.
        verko.AddNftWeapon(accountId, "DSM-" + g, 7, 7);
        var (scope, store) = await Store(version);
        using var _ = scope;

        // Wear is capped at 100 and XP at the top level's XP; the changes are cut to what was applied.
        var change = new ChangeWeaponDataDto { Id = plain.Id, WearChange = 20, XPChange = 100, LevelChange = 1 };
        Assert.Null((await store.WeaponsChangeDatas(accountId, new() { change })).ErrorCode);
        // The same DTO comes back edited. Wear +20 from 90 is cut to 10, XP +100 from 950 is cut
        // to 50, and UniqueId is filled with the weapon's game-data id.
        Assert.Equal((10m, 50, "Plain" + g), (change.WearChange, change.XPChange, change.UniqueId));
        var changed = await program.WithGame(db => db.AccountWeapons.SingleAsync(x => x.Id == plain.Id));
        // Level 2 + 1 = 3, and XP lands at the 1000 cap.
        Assert.Equal((100m, 1000, 3), (changed.Wear, changed.XP, changed.Level));
        // Level 3 − 3 = 0, which is below the lowest level, 1.
        Assert.Equal("SR_Store_WeaponChangeDataUnderMinValue", (await store.WeaponsChangeDatas(accountId, new() { new() { Id = plain.Id, LevelChange = -3 } })).ErrorCode);
        // This id exists but belongs to other, so ownership is checked against accountId.
        Assert.Equal("SR_Weapons_UserDoesntHaveWeapon", (await store.WeaponsChangeDatas(accountId, new() { new() { Id = othersWeapon.Id, XPChange = 1 } })).ErrorCode);

        // An NFT weapon is minted through Verko and waits as Pending; a plain one is just stored.
        var rewarded = await store.RewardWeapons(accountId, new() { new() { UniqueId = "Nft" + g, Wear = 150 }, new() { UniqueId = "Plain" + g } });
        Assert.Null(rewarded.ErrorCode);
        // Data follows the order of the request.
        var minted = rewarded.Data[0];
        Assert.Equal(("MNT-" + g, EnumNftWeaponStatus.Pending, 100m, "nft.png"), (minted.TokenId, minted.Status, minted.Wear, minted.ImageUrl));
        Assert.NotNull(await verko.GetWeaponDynamicData("MNT-" + g, minted.Index!.Value));
        Assert.Equal(EnumNftWeaponStatus.RegularWeapon, rewarded.Data[1].Status);
        // Four rows: the two seeded for this account and the two just rewarded. other's weapon is
        // not counted.
        Assert.Equal(4, await program.WithGame(db => db.AccountWeapons.CountAsync(x => x.AccountId == accountId)));
        // A mint Verko refuses stores nothing.
        var unknown = "unknown-" + g;
        // unknown was never given a wallet by NewAccount.
        Assert.Equal("SR_Store_WeaponMintingFailed", (await store.RewardWeapons(unknown, new() { new() { UniqueId = "Nft" + g } })).ErrorCode);
        Assert.False(await program.WithGame(db => db.AccountWeapons.AnyAsync(x => x.AccountId == unknown)));

        // Dismantling burns the NFT on Verko; a dismantled or missing weapon can't be dismantled again.
        Assert.Null((await store.DismantleWeapons(accountId, new() { new() { Id = nft.Id } })).ErrorCode);
        Assert.Equal(EnumNftWeaponStatus.Dismantled, (await program.WithGame(db => db.AccountWeapons.SingleAsync(x => x.Id == nft.Id))).Status);
        // After the burn, Verko has no dynamic data for the token.
        Assert.Null(await verko.GetWeaponDynamicData("DSM-" + g, 7));
        // A second dismantle of the same weapon gives WeaponIsntYetProcessed, not WeaponNotFound.
        Assert.Equal("SR_Weapons_WeaponIsntYetProcessed", (await store.DismantleWeapons(accountId, new() { new() { Id = nft.Id } })).ErrorCode);
        // -1 matches no row.
        Assert.Equal("SR_Weapons_WeaponNotFound", (await store.DismantleWeapons(accountId, new() { new() { Id = -1 } })).ErrorCode);
    }

    [Fact]
    public async Task UpdateCharactersTokenSendsTheNftDeltasToVerkoAndChangesTheCharacter()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        // Between the two levels, health differs by 20, shield by 5, talent points by 1 and earn
        // rate by 3. These are the deltas Verko should receive.
        var version = await program.AddTables(Table<Characters.LevelsStat>(
            new { ID = "NFT_Ape_Gold", Level = 1, Health = 100, Shield = 10, TalentPoints = 1, CrownEarnRate = 5 },
            new { ID = "NFT_Ape_Gold", Level = 2, Health = 120, Shield = 15, TalentPoints = 2, CrownEarnRate = 8 }));
        var accountId = await NewAccount();
        var other = await NewAccount();
        string nftId = "Ape-" + g, othersNftId = "Ape2-" + g;
        // Both characters start at level 1 on Verko, each owned by a different account.
        foreach (var (owner, id) in new[] { (accountId, nftId), (other, othersNftId) })
            verko.AddNftCharacter(owner, new VerkoClient.NFTCharacterData
            {
                Id = id, Name = id, Level = 1,
                Attributes = new() { new() { trait_type = "Rarity Class", value = "Gold" }, new() { trait_type = "Species", value = "Ape" } }
            });
        var (scope, store) = await Store(version);
        using var _ = scope;

        // Asks for one level (1 → 2), 5 tokens, one talent learn and talent "speed" at 2.
        var change = new ChangeCharacterDataDto { Id = nftId, LevelChange = 1, TokenChange = 5, TalentLearn1Change = 1, Talents = new() { new Talent { name = "speed", value = 2 } } };
        Assert.Null((await store.UpdateCharactersToken(accountId, new() { change }, EnumTransactionType.CharacterLevelUp)).ErrorCode);

        // Verko gets the differences between the two levels' stats.
        var dynamic = verko.GetNftDynamicData(nftId);
        // level reads 1, the change sent, not the new level 2. Tokens and stats follow the same
        // delta rule.
        Assert.Equal((1, 5, 3m, 20, 5, 1), (dynamic.level, dynamic.character_tokens, dynamic.earn_rate, dynamic.health, dynamic.shield, dynamic.talent_points_total));
        Assert.Equal(2, dynamic.talents.Single(x => x.name == "speed").value);
        await program.WithGame(async db =>
        {
            var character = await db.Characters.SingleAsync(x => x.UniqueId == nftId);
            // The game row holds the new level 2, 5 tokens, one learned talent and 1 talent point.
            Assert.Equal((2, 5m, 1, 1), (character.Level, character.CharacterToken, character.TalentLearnCount, character.TalentPoints));
            Assert.Equal(2, (await db.CharacterTalents.SingleAsync(x => x.CharacterId == character.Id && x.TalentId == "speed")).Level);
            return 0;
        });

        // A level without stats, or a character of another player, changes nothing.
        Assert.Equal("SR_DataOrServiceError", (await store.UpdateCharactersToken(accountId, new() { new() { Id = nftId, LevelChange = 5 } }, EnumTransactionType.CharacterLevelUp)).ErrorCode);
        Assert.Equal("SR_GetCharacterForUserFailed", (await store.UpdateCharactersToken(accountId, new() { new() { Id = othersNftId, LevelChange = 1 } }, EnumTransactionType.CharacterLevelUp)).ErrorCode);
        // Verko still holds 1 from the first call, so the failed call sent nothing.
        Assert.Equal(1, verko.GetNftDynamicData(nftId).level);
        // The other player's character never received dynamic data.
        Assert.Equal(0, verko.GetNftDynamicData(othersNftId).level);
    }

    [Fact]
    public async Task BattlePassIsCreatedOnFirstReadAndRegainsEnergyUpToItsCap()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        string eventId = "Bp" + g, brokenEvent = "Broken" + g;
        var version = await program.AddTables(BattlePassEvent(eventId));
        await SetBattlePassSetups(version, eventId, "Token" + g);
        // This event has only the max setup: no energy item, regeneration or paid cap.
        await SetEventSetups(version, brokenEvent, ("event_battlepass_token_energy_max", "50"));
        var accountId = await NewAccount();
        var (scope, store) = await Store(version);
        using var _ = scope;

        // The first read creates the pass full at cap 50, with nothing collected.
        var created = await store.GetBattlePass(accountId, eventId);
        Assert.Equal((50, 0), (created.TokenEnergy, created.TokenCollected));
        // A later request reads the stored pass (with its account).
        var (later, laterStore) = await Store(version);
        using var __ = later;
        var battlePass = await laterStore.GetBattlePass(accountId, eventId);
        Assert.Equal(accountId, battlePass.Account.AccountId);
        // One row after both reads shows the second read did not create another pass.
        Assert.Equal(1, await program.WithGame(db => db.BattlePass.CountAsync(x => x.AccountId == accountId)));

        // 9 hours at 10 per 4 hours: two whole periods, counted once; the clock moves by them.
        var started = DateTime.UtcNow.AddHours(-9);
        (battlePass.TokenEnergy, battlePass.LastTokenUpdated) = (5, started);
        Assert.Null((await store.UpdateBattlePassEnergy(battlePass)).ErrorCode);
        await store.UpdateBattlePassEnergy(battlePass);
        // Two 4-hour periods add 2 × 10 = 20, giving 25. The clock moves 8 hours, keeping the
        // leftover hour, which is too short for the second call to add anything.
        Assert.Equal((25, started.AddHours(8)), (battlePass.TokenEnergy, battlePass.LastTokenUpdated));
        // At the cap the clock restarts; a premium pass has the paid cap.
        battlePass.LastTokenUpdated = DateTime.UtcNow.AddHours(-40);
        await store.UpdateBattlePassEnergy(battlePass);
        Assert.Equal(50, battlePass.TokenEnergy);
        Assert.InRange(battlePass.LastTokenUpdated!.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        // The pass now uses the paid cap of 100, which 40 more hours fill.
        battlePass.SetPremium(4);
        battlePass.LastTokenUpdated = DateTime.UtcNow.AddHours(-40);
        await store.UpdateBattlePassEnergy(battlePass);
        Assert.Equal(100, battlePass.TokenEnergy);

        // GetBattlePass still returns a pass for the broken event. The setups are only reported
        // when energy is updated.
        var broken = await laterStore.GetBattlePass(accountId, brokenEvent);
        Assert.Equal("SR_EventHasBrokenSetups", (await store.UpdateBattlePassEnergy(broken)).ErrorCode);
    }

    [Fact]
    public async Task AccountJobsFillLootboxSlotsSetVipAndLoadoutsAndCapGuestCrowns()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        string character = "Char" + g, ore = "Ore" + g;
        var crownToken = await CrownToken();
        // 150 career points sit between the 100 and 500 thresholds, which gives loot box level 2.
        // The earned cycle alternates BoxA and BoxB.
        var version = await program.AddTables(
            Table<GameItem>(Item("CareerPoints"), Item("Crown"), Item(ore)),
            Table<Lootboxes.EarnedCycle>(new { Index = 1, ItemID = "BoxA" }, new { Index = 2, ItemID = "BoxB" }),
            Table<Player.Career2>(new { PointsRequired = 0, LootboxLevel = 1 }, new { PointsRequired = 100, LootboxLevel = 2 }, new { PointsRequired = 500, LootboxLevel = 3 }),
            Table<ConstantsDto>(new { Key = "vip_subscription_duration_days", Value = 30 }, new { Key = "guest_crownEarnLimit", Value = 100 }),
            Table<Characters.Infos2>(new { ID = character }),
            Table<Characters.LevelsInfo>(new { Level = 1 }));
        var accountId = await NewAccount();
        await Save(new AccountItem { AccountId = accountId, ItemId = "CareerPoints", Quantity = 150 },
            new CharactersData { CharacterId = character, Name = character, AttributesJson = "[]", IsEnabled = true });
        var (scope, store) = await Store(version);
        using var _ = scope;

        // Four slots filled in cycle order at the career's loot box level, then full.
        for (var i = 0; i < 4; i++)
            Assert.False((await store.AddEarnedLootbox(accountId)).IsError);
        // On the fifth add all four slots are taken. This error is read from Message, not
        // ErrorCode.
        Assert.Equal("SR_LootboxAddFull", (await store.AddEarnedLootbox(accountId)).Message);
        var boxes = await program.WithGame(db => db.EarnedLootboxes.Where(x => x.AccountId == accountId).OrderBy(x => x.SlotId).ToListAsync());
        // Slot ids are the strings 1 to 4. The cycle wraps after index 2, and every box takes
        // level 2.
        Assert.Equal(new[] { ("1", "BoxA", 2), ("2", "BoxB", 2), ("3", "BoxA", 2), ("4", "BoxB", 2) }, boxes.Select(x => (x.SlotId, x.LootboxId, x.Level)));

        var vip = await store.AddVIPSubscription(accountId);
        // The end date is 30 days from now, from vip_subscription_duration_days. The 0.1-day
        // margin absorbs elapsed time.
        Assert.InRange(vip.Data.VIPSubscriptionEndDate!.Value, DateTime.UtcNow.AddDays(29.9), DateTime.UtcNow.AddDays(30));
        Assert.Equal("SR_AccountNotFound", (await store.AddVIPSubscription("unknown-" + g)).ErrorCode);

        // A new loadout becomes the only selected one and selects its character.
        Assert.Null((await scope.ServiceProvider.GetRequiredService<CharacterService>().UnlockFreeCharacter(accountId, character)).ErrorCode);
        // The character both loadouts name was unlocked just above through CharacterService.
        var first = await store.SetAccountLoadOut(accountId, new AccountLoadoutRequest { CharacterId = character, Weapon = 1, Emote1 = "wave" });
        var second = await store.SetAccountLoadOut(accountId, new AccountLoadoutRequest { CharacterId = character, Weapon = 2, NameColorId = "red" });
        Assert.Null(second.ErrorCode);
        await program.WithGame(async db =>
        {
            var loadouts = await db.AccountLoadouts.Where(x => x.AccountId == accountId).ToDictionaryAsync(x => x.Id);
            // Saving the second loadout cleared IsSelected on the first.
            Assert.Equal((false, true), (loadouts[first.LoadOutId].IsSelected, loadouts[second.LoadOutId].IsSelected));
            // Weapon is stored as a long, hence 2L.
            Assert.Equal((2L, "red"), (loadouts[second.LoadOutId].Weapon, loadouts[second.LoadOutId].NameColorId));
            // The account's row for the loadout character is marked selected.
            Assert.True((await db.AccountCharacters.SingleAsync(x => x.AccountId == accountId && x.Character.InternalId == character)).IsSelected);
            return 0;
        });

        // A guest's earned crowns are those held (0.5 CRT) plus those paid; a reward past the cap
        // drops its crowns and keeps the rest.
        var guest = await NewAccount(guest: true);
        // 0.5 CRT is 50 crowns at 100 per CRT.
        verko.SetTokenBalance(guest, crownToken, 0.5m);
        // A 40-crown ItemPayment row counts as crowns paid. With 50 held, the earned total is 90
        // against the cap of 100.
        await Save(new PlayerPurchases { AccountId = guest, Item = "Crown", OperationType = EnumOperationType.ItemPayment, PurchasesAmount = 40, PurchasesCount = 1, Date = DateOnly.FromDateTime(DateTime.UtcNow), LastPurchaseDate = DateTime.UtcNow });
        Assert.Equal(90, await store.GetGuestEarnedCrowns(guest));
        StoreServiceDto Reward(int crowns)
        {
            var dto = StoreDto(guest);
            dto.ToReward.Items.AddRange(new[] { new GameItemsDto { item_name = "Crown", amount = crowns }, new GameItemsDto { item_name = ore, amount = 5 } });
            return dto;
        }
        // 90 + 20 exceeds 100, so the crowns are dropped and only the ore is granted.
        var capped = await store.ManageUserResources(Reward(20));
        Assert.Equal(new[] { (ore, 5m) }, capped.Data.ItemsDelta.Select(x => (x.ItemId, x.Quantity)));
        // The balance stays at 0.5 CRT, so no crowns reached the chain.
        Assert.Equal(0.5m, (await verko.GetUserSftsAndTokensByApi(new() { userId = guest }, "tokens")).Data.Single().amount);
        // 90 + 10 lands exactly on 100, which is still within the cap.
        var withinCap = await store.ManageUserResources(Reward(10));
        Assert.Contains(withinCap.Data.ItemsDelta, x => x.ItemId == "Crown" && x.Quantity == 10);
        // The 10 crowns granted read back as 10 crowns.
        Assert.Equal(100, await store.GetGuestEarnedCrowns(guest));
    }
}
