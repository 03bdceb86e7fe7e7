/*
 * Integration tests of WeaponService: listing, fusing, dismantling, sacrificing, upgrading,
 * forging from an event pool and building a weapon's stat list. Seed adds every game-data table
 * the service reads, then writes the Forge1 event's setups into the Redis hash for the new version
 * through GameDataService's own Redis handle, and returns that version for GameScope. Player
 * creates an account with a VerkoClient wallet and inventory items, and Give inserts weapons
 * straight into the database, so each test starts from exact levels, XP, wear and statuses. Stored
 * and Quantity read results back through fresh contexts after each service call.
 */
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.GameData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using VerkoSdk;
using WelsaLor.Services;
using WeaponData = Common.Dto.GameData.Weapon.Data;

namespace WelsaLor.Tests;

/// <summary>
/// The class joins the shared "Program" collection, so it uses the same ProgramFixture and does not
/// run in parallel with the other tests in that collection.
/// </summary>
[Collection("Program")]
public class WeaponTests
{
    private readonly ProgramFixture program;

    public WeaponTests(ProgramFixture program) => this.program = program;

    /// <summary>
    /// Gun_1 to Gun_4 are the star levels of one gun (each star adds a stat bonus), NftGun_1 an
    /// NFT weapon. Prices are paid in Gem (Dust per sacrificed XP, an Ad for a video forge),
    /// rewards are Coin; the forge event Forge1 rolls NftGun_1.
    /// </summary>
    private async Task<string> Seed()
    {
        // Every star row shares the same price, reward pools, fuse count of 3, damage step of 2.5
        // and sacrifice multiplier of 1.5; only the ID, the star and the one stat bonus differ.
        object Gun(int star, string stat, decimal bonus) => new
        {
            WeaponType = "Gun", CollectionID = "C1", StarLevel = star, DamageIncrease = 2.5m, StatType = stat, StatValue = bonus, FusePriceID = "FusePrice",
            FuseRewardPoolID = "FuseReward", FuseItemCount = 3, DismantleRewardPoolID = "DismantleReward", SacrificeXPMultiplier = 1.5m, ID = "Gun_" + star
        };
        // Base stats per weapon type; VisibleOnUI defaults to 1, and weapon_class is the one row
        // hidden with 0.
        object Info(string stat, string value, int visible = 1) => new { WeaponType = "Gun", StatType = stat, StatValue = value, VisibleOnUI = visible };
        // Levels need 0, 100 and 1000 XP. FusePrice costs 2 Gem, FreeUp 1, NftUp 3, ForgePrice 5,
        // ForgePrice10 40 and ForgeAd 1 Ad; sacrifice costs 1 Dust per XP. Fusing gives 1 Coin,
        // dismantling 3 and upgrading 2. ForgePool yields one NftGun_1, and the sacrifice base is
        // 100 XP.
        var version = await program.AddTables(
            GameSeed.Table<WeaponData>(Gun(1, "weapon_fire_rate", 0.1m), Gun(2, "weapon_magazine", 0.5m), Gun(3, "weapon_damage", 5), Gun(4, "weapon_range", 3),
                new { WeaponType = "NftGun", CollectionID = "C1", StarLevel = 1, IsNFT = true, NameID = "nftgun_name", ImageName = "nftgun.png", TokenID = GameSeed.Id("NFTGUN"), ID = "NftGun_1" }),
            GameSeed.Table<Weapon.Levels>(new { Level = 1, XPNeeded = 0, FreeWeaponPriceID = "FreeUp", NFTWeaponPriceID = "NftUp", RewardPoolID = "UpReward" },
                new { Level = 2, XPNeeded = 100, FreeWeaponPriceID = "FreeUp", NFTWeaponPriceID = "NftUp", RewardPoolID = "UpReward" },
                new { Level = 3, XPNeeded = 1000, FreeWeaponPriceID = "FreeUp", NFTWeaponPriceID = "NftUp", RewardPoolID = "UpReward" }),
            GameSeed.Table<Weapon.Info>(Info("weapon_damage", "20"), Info("weapon_fire_rate", "2.5"), Info("weapon_magazine", "25"), Info("weapon_range", "10.5"),
                Info("weapon_auto", "true"), Info("weapon_class", "Rifle", 0)),
            GameSeed.Table<StatGameData>(new { StatID = "weapon_damage", StackingType = "Additive", NameID = "stat_dmg" },
                new { StatID = "weapon_fire_rate", StackingType = "Multiplicative", NameID = "stat_rate" },
                new { StatID = "weapon_magazine", StackingType = "Multiplicative", NameID = "stat_mag" },
                new { StatID = "weapon_range", StackingType = "Additive", NameID = "stat_range" },
                new { StatID = "weapon_auto", NameID = "stat_auto" }, new { StatID = "weapon_class", NameID = "stat_class" }),
            GameSeed.Table<Localization>(new { ID = "stat_dmg", EN = "Damage" }, new { ID = "stat_rate", EN = "Fire rate" }, new { ID = "stat_mag", EN = "Magazine" },
                new { ID = "stat_range", EN = "Range" }, new { ID = "stat_auto" }, new { ID = "stat_class", EN = "Class" }, new { ID = "nftgun_name", EN = "Nft Gun" }),
            GameSeed.Table<GameItem>(new { ItemID = "Gem", Category = "Currency" }, new { ItemID = "Coin", Category = "Currency" },
                new { ItemID = "Dust", Category = "Currency" }, new { ItemID = "Ad", Category = "Video" }),
            GameSeed.Table<Prices>(new { ID = "FusePrice", PriceType = "item", ItemID = "Gem", Amount = 2 }, new { ID = "FreeUp", PriceType = "item", ItemID = "Gem", Amount = 1 },
                new { ID = "NftUp", PriceType = "item", ItemID = "Gem", Amount = 3 }, new { ID = "weapon_sacrifice_cost_per_xp_gained", PriceType = "item", ItemID = "Dust", Amount = 1 },
                new { ID = "ForgePrice", PriceType = "item", ItemID = "Gem", Amount = 5 }, new { ID = "ForgePrice10", PriceType = "item", ItemID = "Gem", Amount = 40 },
                new { ID = "ForgeAd", PriceType = "item", ItemID = "Ad", Amount = 1 }),
            GameSeed.Table<RewardPool>(new { ID = "FuseReward", RNGMethod = "roll_each", RewardType = "item", RewardID = "Coin", AmountMin = 1, AmountMax = 1, Chance = 100 },
                new { ID = "DismantleReward", RNGMethod = "roll_each", RewardType = "item", RewardID = "Coin", AmountMin = 3, AmountMax = 3, Chance = 100 },
                new { ID = "UpReward", RNGMethod = "roll_each", RewardType = "item", RewardID = "Coin", AmountMin = 2, AmountMax = 2, Chance = 100 },
                new { ID = "ForgePool", RNGMethod = "roll_each", RewardType = "weapon", RewardID = "NftGun_1", AmountMin = 1, AmountMax = 1, Chance = 100 }),
            GameSeed.Table<EventCalendar>(new { EventType = "WeaponForge", EventID = "Forge1", IsEnabled = true, StartTime = DateTime.UtcNow.AddDays(-1), EndTime = DateTime.UtcNow.AddDays(1) }),
            GameSeed.Table<ConstantsDto>(new { Key = "weapon_sacrifice_base_xp", Value = 100 }));
        // The forge event's setups, as the event-setup worker (not in this code base) stores them.
        using var scope = await program.GameScope(version);
        // Each setup names one part of the forge: the reward pool, the 10-roll price, the single
        // price and the daily free price.
        var setups = new RedisEventSetupValue
        {
            EventID = "Forge1", IsEnabled = true, EventSetups = new()
            {
                new() { StatType = "event_forge_rewardPoolID", StatValue = "ForgePool" }, new() { StatType = "event_forge_priceID_x10", StatValue = "ForgePrice10" },
                new() { StatType = "event_forge_priceID_1", StatValue = "ForgePrice" }, new() { StatType = "event_forge_dailyFreePriceID", StatValue = "ForgeAd" }
            }
        };
        // The cast to GameDataService gives access to its RedisDB, and the field is keyed by event
        // id under the version's hash key.
        await ((GameDataService)scope.ServiceProvider.GetRequiredService<IGameDataService>()).RedisDB
            .HashSetAsync(IGameDataService.GetHashKey(version), "Forge1", JsonConvert.SerializeObject(setups));
        return version;
    }

    private async Task<string> Player(params (string Item, decimal Quantity)[] items)
    {
        // The account gets a wallet in VerkoClient, dated now, before its inventory rows are
        // added.
        var account = await program.Account();
        program.Get<VerkoClient>().AddWallet(account, DateTime.UtcNow);
        await program.WithGame(db =>
        {
            db.AccountItems.AddRange(items.Select(x => new AccountItem { AccountId = account, ItemId = x.Item, Quantity = x.Quantity }));
            return db.SaveChangesAsync();
        });
        return account;
    }

    /// <summary>
    /// Any status other than RegularWeapon also sets TokenId "NFTGUN-1" and Nonce 1, so every
    /// NFT-status weapon from here shares that token and nonce.
    /// </summary>
    private Task<AccountWeapon> Give(string account, string gameDataId, int level = 1, int xp = 0, EnumNftWeaponStatus status = EnumNftWeaponStatus.RegularWeapon, decimal wear = 0) =>
        program.WithGame(async db =>
        {
            var weapon = new AccountWeapon { AccountId = account, GameDataId = gameDataId, Level = level, XP = xp, Wear = wear, Status = status, UtcCreated = DateTime.UtcNow };
            if (status != EnumNftWeaponStatus.RegularWeapon)
                (weapon.TokenId, weapon.Nonce) = ("NFTGUN-1", 1);
            db.AccountWeapons.Add(weapon);
            await db.SaveChangesAsync();
            // The weapon is returned after SaveChangesAsync, so its generated Id is set.
            return weapon;
        });

    /// <summary>
    /// AsNoTracking in a separate context reads the row as stored after the service call, not an
    /// entity cached earlier.
    /// </summary>
    private Task<AccountWeapon> Stored(long id) => program.WithGame(db => db.AccountWeapons.AsNoTracking().SingleAsync(x => x.Id == id));

    /// <summary>
    /// Returns 0 when the account has no row for the item; SingleOrDefaultAsync would throw if two
    /// rows existed for it.
    /// </summary>
    private Task<decimal> Quantity(string account, string item) =>
        program.WithGame(db => db.AccountItems.Where(x => x.AccountId == account && x.ItemId == item).Select(x => x.Quantity).SingleOrDefaultAsync());

    [Fact]
    public async Task WeaponsAreListedFusedDismantledAndSacrificed()
    {
        var version = await Seed();
        var player = await Player(("Gem", 10), ("Dust", 300));
        // main is level 2 with 150 XP and wear 30; the copies are level 3 with 50 XP and level 1
        // with 20 XP.
        var (main, copy1, copy2) = (await Give(player, "Gun_1", 2, 150, wear: 30), await Give(player, "Gun_1", 3, 50), await Give(player, "Gun_1", 1, 20));
        // pending is the only non-regular weapon here; fodder carries 40 XP for the sacrifice; top
        // is the highest star, Gun_4.
        var (pending, spare, fodder, top) = (await Give(player, "Gun_1", status: EnumNftWeaponStatus.Pending), await Give(player, "Gun_1"), await Give(player, "Gun_1", xp: 40), await Give(player, "Gun_4"));
        var other = await Player();
        // The other player's only weapon, a regular one.
        var foreign = await Give(other, "Gun_1");
        using var scope = await program.GameScope(version);
        var weapons = scope.ServiceProvider.GetRequiredService<WeaponService>();

        // Pending weapons are listed, other players' are not.
        Assert.Equal(new[] { main.Id, copy1.Id, copy2.Id, pending.Id, spare.Id, fodder.Id, top.Id }, (await weapons.GetAllUserWeapons(player)).Select(x => x.Id).Order());
        // The stored level, XP and wear are returned as given.
        var got = await weapons.GetUserWeapon(player, main.Id);
        Assert.Equal((2, 150, 30m), (got.Level, got.XP, got.Wear));
        // Asking for another player's weapon gives null.
        Assert.Null(await weapons.GetUserWeapon(player, foreign.Id));
        // The internal listing also holds all seven of the player's weapons, pending included.
        Assert.Equal(7, (await weapons.GetUserWeaponsByUserInternal(player)).NewWeaponsData.Count());

        // Returns only the error code, which is null on success.
        async Task<string> Fuse(long mainId, params long[] copies) => (await weapons.FuseWeapon(player, new FuseWeaponDto { MainWeapon = mainId, SecondaryWeaponsToFuse = copies.ToList() })).ErrorCode;
        // FuseItemCount 3 means the main weapon plus two copies, so one copy is refused.
        Assert.Equal("SR_Weapons_DifferentWeaponsAmountForFusion", await Fuse(main.Id, copy1.Id));
        // The foreign copy is checked before the pending one.
        Assert.Equal("SR_Weapons_UserDoesntHaveWeapon", await Fuse(main.Id, copy1.Id, foreign.Id));
        Assert.Equal("SR_Weapons_WeaponIsntYetProcessed", await Fuse(main.Id, copy1.Id, pending.Id));
        // The main weapon cannot also count as one of its own copies.
        Assert.Equal("SR_Weapons_WrongWeaponsForFusion", await Fuse(main.Id, copy1.Id, main.Id));
        // No star-5 row exists above Gun_4.
        Assert.Equal("SR_Weapons_HighestPossibleRarityIsAlreadyApplied", await Fuse(top.Id, copy1.Id, copy2.Id));
        // Fusing: one star up, the highest level and all the XP of the copies, wear repaired.
        var fused = await weapons.FuseWeapon(player, new FuseWeaponDto { MainWeapon = main.Id, SecondaryWeaponsToFuse = new() { copy1.Id, copy2.Id } });
        // With two owned, regular Gun_1 copies the fusion succeeds.
        Assert.Null(fused.ErrorCode);
        var stored = await Stored(main.Id);
        // Star Gun_1 becomes Gun_2, the level is the highest of 2, 3 and 1, XP is 150 + 50 + 20 =
        // 220, and wear is reset to 0.
        Assert.Equal(("Gun_2", 3, 220, 0m), (stored.GameDataId, stored.Level, stored.XP, stored.Wear));
        // Fused copies stay in the table with Dismantled status.
        Assert.Equal(EnumNftWeaponStatus.Dismantled, (await Stored(copy1.Id)).Status);
        // Gem 10 − 2 (FusePrice) = 8, plus 1 Coin from FuseReward.
        Assert.Equal((8m, 1m), (await Quantity(player, "Gem"), await Quantity(player, "Coin")));

        // Dismantling: for a reward, only workable weapons of the player, never the last regular one.
        Assert.Null((await weapons.DismantleWeapon(player, new DismantleWeaponDto { WeaponId = spare.Id })).ErrorCode);
        // DismantleReward adds 3 Coin to the earlier 1.
        Assert.Equal((EnumNftWeaponStatus.Dismantled, 4m), ((await Stored(spare.Id)).Status, await Quantity(player, "Coin")));
        // A pending weapon cannot be dismantled.
        Assert.Equal("SR_Weapons_DifferentStatusOfWeapons", (await weapons.DismantleWeapon(player, new DismantleWeaponDto { WeaponId = pending.Id })).ErrorCode);
        Assert.Equal("SR_Weapons_UserDoesntHaveWeapon", (await weapons.DismantleWeapon(player, new DismantleWeaponDto { WeaponId = foreign.Id })).ErrorCode);
        // The other player owns only this one regular weapon, so it cannot be dismantled.
        Assert.Equal("SR_Weapons_CannotDismantleLastDefaultWeapon", (await weapons.DismantleWeapon(other, new DismantleWeaponDto { WeaponId = foreign.Id })).ErrorCode);

        // Sacrificing: (base XP + the copy's XP) × its multiplier, paid per XP gained; a pending copy is refused.
        Assert.Equal("SR_Weapons_DifferentStatusOfWeapons", (await weapons.SacrificeWeapon(player, new SacrificeWeaponDto { MainWeapon = main.Id, SecondaryWeaponsToSacrifice = new() { pending.Id } })).ErrorCode);
        // fodder has 40 XP: (100 base + 40) × 1.5 = 210 XP for main.
        var sacrificed = await weapons.SacrificeWeapon(player, new SacrificeWeaponDto { MainWeapon = main.Id, SecondaryWeaponsToSacrifice = new() { fodder.Id } });
        Assert.Null(sacrificed.ErrorCode);
        // main goes from 220 to 430 XP, and Dust 300 − 210 = 90 at 1 Dust per XP gained.
        Assert.Equal((220 + 210, 90m), ((await Stored(main.Id)).XP, await Quantity(player, "Dust")));
        // Like fused copies, the sacrificed one is kept with Dismantled status.
        Assert.Equal(EnumNftWeaponStatus.Dismantled, (await Stored(fodder.Id)).Status);
        Assert.Equal("SR_Weapons_UserDoesntHaveWeapon", (await weapons.SacrificeWeapon(player, new SacrificeWeaponDto { MainWeapon = main.Id, SecondaryWeaponsToSacrifice = new() { foreign.Id } })).ErrorCode);
    }

    [Fact]
    public async Task WeaponsAreUpgradedByXpAndForgedFromTheEventPool()
    {
        var version = await Seed();
        // 60 Gem cover both upgrades and both forge prices; 2 Ad allow two tries at the video
        // forge.
        var player = await Player(("Gem", 60), ("Ad", 2));
        // free (150 XP) and nft (100 XP) both have enough for level 2 at 100 XP; top is already at
        // level 3, the highest row.
        var (free, nft, pending, top) = (await Give(player, "Gun_1", xp: 150), await Give(player, "NftGun_1", xp: 100, status: EnumNftWeaponStatus.WorkableNft),
            await Give(player, "NftGun_1", xp: 100, status: EnumNftWeaponStatus.Pending), await Give(player, "Gun_1", 3, 1000));
        using var scope = await program.GameScope(version);
        var weapons = scope.ServiceProvider.GetRequiredService<WeaponService>();

        async Task<string> Upgrade(long id) => (await weapons.UpgradeWeapon(player, new UpgradeWeaponDto { WeaponId = id })).ErrorCode;
        // Both upgrades succeed, one for the regular weapon and one for the workable NFT weapon.
        Assert.Null(await Upgrade(free.Id));
        Assert.Null(await Upgrade(nft.Id));
        Assert.Equal((2, 2), ((await Stored(free.Id)).Level, (await Stored(nft.Id)).Level));
        // The free weapon pays 1 Gem, the NFT weapon 3; each gets the reward of its former level.
        Assert.Equal((56m, 4m), (await Quantity(player, "Gem"), await Quantity(player, "Coin")));
        // free is now at level 2 with 150 XP, short of the 1000 that level 3 needs.
        Assert.Equal("SR_Weapons_WeaponNotEnoughXP", await Upgrade(free.Id));
        // No level 4 row exists above level 3.
        Assert.Equal("SR_Weapons_MaxLevelAlreadyApplied", await Upgrade(top.Id));
        // Pending weapons cannot be upgraded.
        Assert.Equal("SR_Weapons_DifferentStatusOfWeapons", await Upgrade(pending.Id));

        // Forging mints the rolled NFT weapon (pending until processed); the x10 price rolls ten.
        async Task<ForgeWeaponResponse> Forge(string priceId, string eventId = "Forge1") => await weapons.ForgeWeapon(player, new ForgeWeaponDto { EventId = eventId, PriceId = priceId });
        // ForgePrice costs 5 Gem and rolls once.
        Assert.Null((await Forge("ForgePrice")).ErrorCode);
        Assert.Null((await Forge("ForgePrice10")).ErrorCode);
        // Ids above top.Id pick out only the weapons minted by the forges, leaving out the seeded
        // NftGun_1 rows.
        var minted = await program.WithGame(db => db.AccountWeapons.Where(x => x.AccountId == player && x.GameDataId == "NftGun_1" && x.Id > top.Id).ToListAsync());
        // 1 + 10 = 11 minted weapons.
        Assert.Equal(11, minted.Count);
        // Each minted weapon takes its image from NftGun_1's ImageName.
        Assert.All(minted, x => Assert.Equal((EnumNftWeaponStatus.Pending, "nftgun.png"), (x.Status, x.ImageUrl)));
        // Every minted weapon gets its own Index.
        Assert.Equal(11, minted.Select(x => x.Index).Distinct().Count());
        // 56 − 5 − 40 = 11 Gem left.
        Assert.Equal(11m, await Quantity(player, "Gem"));

        // A video price forges once per day.
        var video = await Forge("ForgeAd");
        // The video forge succeeds and sets LastForgeDate in the forge cloud data to today, in
        // UTC.
        Assert.Null(video.ErrorCode);
        Assert.Equal(DateTime.UtcNow.Date, video.WeaponForgeCloudData.LastForgeDate.Date);
        // A second video forge on the same day is refused.
        Assert.Equal("SR_WeaponForge_OnlyOneVideoPerDay", (await Forge("ForgeAd")).ErrorCode);
        // The refusal spends no Ad: 2 − 1 = 1.
        Assert.Equal(1m, await Quantity(player, "Ad"));
        // An event id with no calendar row fails before any price is checked.
        Assert.Equal("SR_Weapons_ForgeEventNotFound", (await Forge("ForgePrice", "Nowhere")).ErrorCode);
        // A price that the event does not name forges nothing.
        Assert.Equal("SR_DataOrServiceError", (await Forge("FreeUp")).ErrorCode);
        // The refused forges took no Gem.
        Assert.Equal(11m, await Quantity(player, "Gem"));
    }

    [Fact]
    public async Task WeaponStatListAddsLevelDamageAndStacksStarBonusesByTheStatsStackingType()
    {
        var version = await Seed();
        var player = await Player();
        using var scope = await program.GameScope(version);
        var gameData = scope.ServiceProvider.GetRequiredService<IGameDataService>();
        var weapons = scope.ServiceProvider.GetRequiredService<WeaponService>();
        var stats = (await gameData.GetStats()).ToDictionary(x => x.StatID);
        var localizations = (await gameData.GetLocalizations()).ToDictionary(x => x.ID, x => x.EN);
        // Weapon rows are grouped by (WeaponType, CollectionID), so Gun and NftGun stay in
        // separate groups although both are in C1.
        var datas = (await gameData.GetWeaponDatas()).GroupBy(x => (x.WeaponType, x.CollectionID)).ToDictionary(x => x.Key, x => x.ToList());

        // Gives the player a new weapon at the level, finds its game-data row by ID and maps each
        // stat name to its value; for Gun_1 at level 1 the damage is 20 + 0 × 2.5, and only star
        // 1's 0.1 applies, giving a fire rate of 2.5 × 1.1 = 2.75.
        async Task<Dictionary<string, object>> StatList(string id, int level) =>
            (await weapons.GetWeaponStatList(await Give(player, id, level), datas.Values.SelectMany(x => x).Single(x => x.ID == id), stats, localizations, datas))
            .ToDictionary(x => x.Name, x => x.Value);

        // Star 4 at level 4: damage 20 + 3 levels × 2.5, then +5 (additive); fire rate 2.5 × 1.1
        // and magazine 25 × 1.5, an int kept whole (multiplicative); range 10.5 + 3 (additive);
        // a bool as it is, named by its stat id when it has no text; hidden stats left out.
        Assert.Equal(new Dictionary<string, object> { ["Damage"] = 32.5m, ["Fire rate"] = 2.75m, ["Magazine"] = 37, ["Range"] = 13.5m, ["weapon_auto"] = true },
            await StatList("Gun_4", 4));
        // Star 1 at level 1: only the first star's bonus.
        Assert.Equal(new Dictionary<string, object> { ["Damage"] = 20m, ["Fire rate"] = 2.75m, ["Magazine"] = 25, ["Range"] = 10.5m, ["weapon_auto"] = true },
            await StatList("Gun_1", 1));
    }
}
