/*
 * Tests StoreService's resource transaction (ManageUserResources) and its price step
 * (ManageStoreServicePrice) against the shared program fixture. The partial class also holds the
 * seeding helpers that StoreJobsTests uses. Each test writes tables into a new game-data version
 * with program.AddTables, creates accounts in both the game database and Verko, and then takes a
 * StoreService from a scope that reads that version. Event setups live in Redis hashes keyed by
 * version, so they are written only after AddTables returns it. Checks go through item quantities,
 * the Operations ledger, purchase counters, IAP rows and Verko token balances.
 */
using System.Globalization;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Dto;
using Common.Dto.GameData;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RedLockNet.SERedis;
using StackExchange.Redis;
using VerkoSdk;
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// The store's resource transaction and payment: ManageUserResources and ManageStoreServicePrice.
/// The seeding helpers for all store tests (this file and StoreJobsTests.cs) are at the top.
/// </summary>
[Collection("Program")]
public partial class StoreTests
{
    private readonly ProgramFixture program;
    /// <summary>
    /// Resolved from the program, so wallets and balances set through this client are what the
    /// store sees.
    /// </summary>
    private readonly VerkoClient verko;

    /// <summary>
    /// xUnit passes in the fixture shared by the Program collection.
    /// </summary>
    public StoreTests(ProgramFixture program)
    {
        this.program = program;
        verko = program.Get<VerkoClient>();
    }

    // ------------------------------------------------------------------ seeding

    /// <summary>
    /// A game-data table of T (under its TableName) from anonymous rows: each property of T is a
    /// column; a column a row does not name gets an empty, zero or false value.
    /// </summary>
    private static (string, string) Table<T>(params object[] rows)
    {
        // The same property order builds the header and every row, so the cells stay aligned.
        var props = typeof(T).GetProperties();
        string Cell(System.Reflection.PropertyInfo p, object row)
        {
            // Looks the column up on the anonymous row by name. A column the row does not name
            // gives null.
            var value = row.GetType().GetProperty(p.Name)?.GetValue(row);
            // Dates and numbers are written with the invariant culture, so 1.5 stays "1.5"
            // whatever the machine's culture.
            if (value is DateTime date) return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value != null) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var type = p.PropertyType;
            // Reference and nullable columns that the row leaves out become empty cells.
            if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null) return "";
            // Other value types get false, a fixed date, the first enum name or "0".
            return type == typeof(bool) ? "false" : type == typeof(DateTime) ? "2000-01-01 00:00:00" : type.IsEnum ? Enum.GetNames(type)[0] : "0";
        }
        // Each row type carries a static TableName field naming its table.
        var key = (string)typeof(T).GetField("TableName")!.GetValue(null);
        // The second header line repeats "string" once per column.
        return (key, TestGameData.Csv(string.Join(",", props.Select(p => p.Name)), string.Join(",", props.Select(_ => "string")),
            rows.Select(row => string.Join(",", props.Select(p => Cell(p, row)))).ToArray()));
    }

    /// <summary>
    /// A GameItem row whose name id equals its item id.
    /// </summary>
    private static object Item(string id) => new { ItemID = id, NameID = id, Category = "test" };

    /// <summary>
    /// A player account of the game database that the Verko stand-in knows too.
    /// </summary>
    private async Task<string> NewAccount(bool guest = false)
    {
        // A Guid-based id keeps each account separate across tests that share the database.
        var accountId = "store-" + Guid.NewGuid().ToString("N");
        await program.WithGame(db =>
        {
            var account = PlayerAccount.New(accountId);
            account.IsGuest = guest;
            db.PlayerAccounts.Add(account);
            return db.SaveChangesAsync();
        });
        // Gives the same id a wallet on Verko, so store calls for the account reach a known user
        // there.
        verko.AddWallet(accountId, DateTime.UtcNow);
        return accountId;
    }

    /// <summary>
    /// Adds rows of any entity types and saves them with a single SaveChanges.
    /// </summary>
    private Task Save(params object[] rows) =>
        program.WithGame(db =>
        {
            db.AddRange(rows);
            return db.SaveChangesAsync();
        });

    /// <summary>
    /// The token that the item "Crown" stands for (one CRT is 100 crowns), made once.
    /// </summary>
    private async Task<string> CrownToken()
    {
        // Reads without tracking and reuses an existing Crown row, so every test shares one token
        // id.
        var row = await program.WithGame(db => db.BlockchainItems.AsNoTracking().FirstOrDefaultAsync(x => x.ItemId == "Crown"));
        if (row == null)
            await Save(row = new BlockchainItem { ItemId = "Crown", TokenId = "CRT-test", Collection = "CRT-test", TokenType = EnumBlockchainTokenType.Token });
        // Registers the item-to-token mapping with Verko whether the row was just made or found.
        verko.AddBlockchainItem("Crown", row.TokenId);
        return row.TokenId;
    }

    /// <summary>
    /// Event setups as the game-data service reads them: a Redis hash per game-data version.
    /// </summary>
    private async Task SetEventSetups(string version, string eventId, params (string Type, string Value)[] setups)
    {
        // The database index comes from configuration, the same setting the program reads.
        var redis = program.Get<IConnectionMultiplexer>().GetDatabase(program.Get<IConfiguration>().GetValue<int>("Redis:RedisEventSetupsInt"));
        // The hash field is the event id, and its value is the JSON of one enabled setup record
        // that started a day ago. Each pair becomes a Setup row under the event's id.
        await redis.HashSetAsync(IGameDataService.GetHashKey(version), eventId, JsonConvert.SerializeObject(new RedisEventSetupValue
        {
            EventID = eventId, EventSetupID = eventId, IsEnabled = true, StartTime = DateTime.UtcNow.AddDays(-1),
            EventSetups = setups.Select(x => new EventCalendar.Setup { SetupID = eventId, StatType = x.Type, StatValue = x.Value }).ToList()
        }));
    }

    /// <summary>
    /// A running battle-pass event with its setups: energy item, 4-hour regeneration of 10, caps 50 and 100.
    /// </summary>
    private static (string, string) BattlePassEvent(string eventId) =>
        Table<EventCalendar>(new { EventType = "BattlePass", EventID = eventId, StartTime = DateTime.UtcNow.AddDays(-1), EndTime = DateTime.UtcNow.AddDays(10), IsEnabled = true, EventSetupID = eventId });

    private Task SetBattlePassSetups(string version, string eventId, string tokenItem) =>
        SetEventSetups(version, eventId, ("event_battlepass_token_energy_itemID", tokenItem),
            ("event_battlepass_token_energy_regeneration_hours", "4"), ("event_battlepass_token_energy_regeneration_amount", "10"),
            ("event_battlepass_token_energy_max", "50"), ("event_battlepass_token_energy_paid_max", "100"));

    /// <summary>
    /// The program's StoreService in a scope that reads the given game-data version.
    /// </summary>
    private async Task<(IServiceScope, StoreService)> Store(string version)
    {
        // The scope is the caller's to dispose; the service lives only as long as the scope.
        var scope = await program.GameScope(version);
        return (scope, scope.ServiceProvider.GetRequiredService<StoreService>());
    }

    /// <summary>
    /// Every list, such as ToBurn and ToReward, is filled by the test after this call.
    /// </summary>
    private static StoreServiceDto StoreDto(string accountId, string description = "store test") =>
        new(accountId, null, description, EnumTransactionType.ShopDataPurchase, EnumPlatform.Android, null);

    /// <summary>
    /// Every operation from every transaction of the account, lowest id first, with the transaction
    /// loaded for status checks.
    /// </summary>
    private Task<List<Operation>> Ledger(string accountId) =>
        program.WithGame(db => db.Operations.AsNoTracking().Include(x => x.Transaction)
            .Where(x => x.Transaction.AccountId == accountId).OrderBy(x => x.Id).ToListAsync());

    /// <summary>
    /// Returns 0 when the account has no row for the item.
    /// </summary>
    private Task<decimal> DbItem(string accountId, string itemId) =>
        program.WithGame(db => db.AccountItems.Where(x => x.AccountId == accountId && x.ItemId == itemId).Select(x => x.Quantity).FirstOrDefaultAsync());

    /// <summary>
    /// Returns 0 when the account holds none of the token.
    /// </summary>
    private async Task<decimal> Balance(string accountId, string tokenId) =>
        (await verko.GetUserSftsAndTokensByApi(new VerkoSdk.ApiModels.User.GetUserSftsAndTokensDto { userId = accountId }, "tokens"))
        .Data.FirstOrDefault(x => x.tokenId == tokenId)?.amount ?? 0;

    // ------------------------------------------------------------------ ManageUserResources

    [Fact]
    public async Task ManageUserResourcesPaysAndGrantsEverythingInOneLedgeredTransaction()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        // One Guid fragment makes every id in this test unique.
        string gem = "Gem" + g, ore = "Ore" + g, shard = "Shard" + g, weapon = "Wpn" + g, character = "Char" + g, bpToken = "BpToken" + g, eventId = "Bp" + g;
        var crownToken = await CrownToken();
        // The weapon is an NFT with token WPN-<g>, so rewarding it mints through Verko.
        var version = await program.AddTables(
            Table<GameItem>(Item(gem), Item(ore), Item(shard), Item("Crown")),
            Table<Weapon.Data>(new { ID = weapon, IsNFT = true, TokenID = "WPN-" + g, NameID = weapon + "_name", ImageName = "wpn.png", StarLevel = 3 }),
            Table<Localization>(new { ID = weapon + "_name", EN = "Blaster" }),
            Table<Characters.Infos2>(new { ID = character, TalentID = "talent" }),
            Table<Characters.LevelsInfo>(new { Level = 1 }),
            Table<Characters.Skins>(new { CharacterType = character, SkinID = "Skin1" }),
            BattlePassEvent(eventId),
            Table<ConstantsDto>(new { Key = "vip_subscription_duration_days", Value = 30 }),
            Table<Lootboxes.EarnedCycle>(new { Index = 1, ItemID = "Lootbox" + g }));
        await SetBattlePassSetups(version, eventId, bpToken);
        var accountId = await NewAccount();
        // 10 gems to pay 4 from. shard is an SFT blockchain item, so its reward is checked as a
        // Verko balance.
        await Save(new AccountItem { AccountId = accountId, ItemId = gem, Quantity = 10 },
            new BlockchainItem { ItemId = shard, TokenId = "SFT-" + g, Collection = "SFT-" + g, TokenType = EnumBlockchainTokenType.SFT },
            new CharactersData { CharacterId = character, Name = character, AttributesJson = "[]", IsEnabled = true });
        // 5 CRT is 500 crowns, enough for the 300 burned.
        verko.SetTokenBalance(accountId, crownToken, 5);
        verko.AddBlockchainItem(shard, "SFT-" + g);

        var (scope, store) = await Store(version);
        using var _ = scope;
        var dto = StoreDto(accountId);
        dto.StoreItemId = "Store" + g;
        dto.ToBurn.Items.AddRange(new[] { new GameItemsDto { item_name = gem, amount = 4 }, new GameItemsDto { item_name = "Crown", amount = 300 } });
        dto.ToReward.Items.AddRange(new[] { new GameItemsDto { item_name = ore, amount = 7 }, new GameItemsDto { item_name = shard, amount = 3 } });
        dto.ToReward.Weapons.Add(new GameWeaponDto { item_name = weapon, amount = 1, Level = 1 });
        dto.ToReward.Characters.Add(new GameCharacterDto { item_name = character, amount = 1 });
        dto.ToReward.CharacterSkins.Add(new GameCharacterSkinDto { item_name = character, SkinId = "Skin1", amount = 1 });
        // 30 tokens are taken out of the pass's starting energy of 50.
        dto.BattlePassData.BattlePassTokens.Add(new GameBattlePassDto { item_name = bpToken, amount = 30 });
        dto.AddVipSubscription = true;
        dto.AddEarnedLootboxCount = 1;
        // A receipt already validated by ManageStoreServicePrice (stored by the same context).
        var receipt = new IAPTransaction { Receipt = "receipt-" + g, PlatformType = EnumPlatform.Android };
        var gameContext = scope.ServiceProvider.GetRequiredService<GameContext>();
        gameContext.IAPTransactions.Add(receipt);
        await gameContext.SaveChangesAsync();
        // The receipt already has its database id, which the ledger check at the end links back
        // to.
        dto.Receipt = receipt;

        var result = await store.ManageUserResources(dto);

        Assert.Null(result.ErrorCode);
        // Paid: 4 gems from the inventory, 300 crowns = 3 CRT on chain.
        Assert.Equal(6, await DbItem(accountId, gem));
        // 5 − 3 = 2 CRT left.
        Assert.Equal(2, await Balance(accountId, crownToken));
        // Granted: items, tokens, an NFT weapon minted through Verko, character, skin, battle-pass
        // tokens out of the pass's energy, VIP and a loot box.
        Assert.Equal(7, await DbItem(accountId, ore));
        Assert.Equal(3, await Balance(accountId, "SFT-" + g));
        await program.WithGame(async db =>
        {
            var newWeapon = await db.AccountWeapons.SingleAsync(x => x.AccountId == accountId);
            Assert.Equal((weapon, "WPN-" + g, EnumNftWeaponStatus.Pending, "wpn.png"), (newWeapon.GameDataId, newWeapon.TokenId, newWeapon.Status, newWeapon.ImageUrl));
            Assert.NotNull(await verko.GetWeaponDynamicData("WPN-" + g, newWeapon.Index!.Value));
            Assert.True(await db.AccountCharacters.AnyAsync(x => x.AccountId == accountId && x.Character.InternalId == character));
            Assert.True(await db.AccountCharacterSkins.AnyAsync(x => x.AccountId == accountId && x.SkinId == "Skin1" && x.IsSelected));
            var battlePass = await db.BattlePass.SingleAsync(x => x.AccountId == accountId && x.EventId == eventId);
            // 30 collected out of 50 energy leaves 20.
            Assert.Equal((30, 20), (battlePass.TokenCollected, battlePass.TokenEnergy));
            var account = await db.PlayerAccounts.SingleAsync(x => x.AccountId == accountId);
            Assert.InRange(account.VIPSubscriptionEndDate!.Value, DateTime.UtcNow.AddDays(29), DateTime.UtcNow.AddDays(31));
            Assert.Equal(1, account.EarnedLootboxCount);
            Assert.Equal("Lootbox" + g, (await db.EarnedLootboxes.SingleAsync(x => x.AccountId == accountId)).LootboxId);
            // Daily purchase totals: the store item, each payment and each item reward.
            var purchases = await db.PlayerPurchases.Where(x => x.AccountId == accountId).ToListAsync();
            // Five rows: the store item, two payments (gem and Crown) and two item rewards (ore
            // and shard).
            Assert.Equal(5, purchases.Count);
            Assert.Equal(300, purchases.Single(x => x.Item == "Crown" && x.OperationType == EnumOperationType.ItemPayment).PurchasesAmount);
            return 0;
        });
        Assert.Contains(result.Data.ItemsDelta, x => x.ItemId == gem && x.Quantity == -4);
        // The deltas also include PlayerProfile_NameColor_Golden, though no reward in the DTO
        // names it.
        Assert.Contains(result.Data.ItemsDelta, x => x.ItemId == "PlayerProfile_NameColor_Golden");

        // One successful transaction holds every step as an operation.
        var ledger = await Ledger(accountId);
        Assert.Single(ledger.Select(x => x.TransactionId).Distinct());
        Assert.Equal(EnumTransactionStatus.Success, ledger[0].Transaction.Status);
        Assert.All(ledger, x => Assert.Equal(EnumOperationStatus.Success, x.Status));
        // The expected order is store item, receipt (by the hash of its text), battle-pass burn,
        // payments, item rewards, weapon, character and skin. The weapon's Item is left out of the
        // comparison.
        Assert.Equal(new[]
        {
            (EnumOperationType.StoreItemPurchase, dto.StoreItemId), (EnumOperationType.ReceiptPayment, StoreService.GetReceiptHash(receipt.Receipt)), (EnumOperationType.BurnExecute, bpToken),
            (EnumOperationType.ItemPayment, gem), (EnumOperationType.ItemPayment, "Crown"),
            (EnumOperationType.ItemReward, ore), (EnumOperationType.ItemReward, shard),
            (EnumOperationType.RewardWeapon, null), (EnumOperationType.RewardCharacter, character), (EnumOperationType.RewardCharacterSkin, character)
        }, ledger.Select(x => (x.Type, x.Type == EnumOperationType.RewardWeapon ? null : x.Item)));
        // The receipt row points to the ReceiptPayment operation, second in the ledger.
        Assert.Equal(ledger[1].Id, (await program.WithGame(db => db.IAPTransactions.SingleAsync(x => x.Id == receipt.Id))).OperationId);
    }

    [Fact]
    public async Task ManageUserResourcesGrantsNothingWhenThePaymentFailsOrTheAccountIsLocked()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        string gem = "Gem" + g, ore = "Ore" + g, weapon = "Wpn" + g;
        var crownToken = await CrownToken();
        var version = await program.AddTables(
            Table<GameItem>(Item(gem), Item(ore), Item("Crown")),
            Table<Weapon.Data>(new { ID = weapon, NameID = weapon }));
        var accountId = await NewAccount();
        await Save(new AccountItem { AccountId = accountId, ItemId = gem, Quantity = 10 });
        verko.SetTokenBalance(accountId, crownToken, 1);

        var (scope, store) = await Store(version);
        using var _ = scope;
        // Builds a fresh DTO for every call, so no attempt reuses one an earlier call was given.
        StoreServiceDto Purchase()
        {
            var dto = StoreDto(accountId);
            dto.ToBurn.Items.AddRange(new[] { new GameItemsDto { item_name = gem, amount = 4 }, new GameItemsDto { item_name = "Crown", amount = 300 } });
            dto.ToReward.Items.Add(new GameItemsDto { item_name = ore, amount = 7 });
            dto.ToReward.Weapons.Add(new GameWeaponDto { item_name = weapon, amount = 1, Level = 1 });
            return dto;
        }

        // 300 crowns asked, 100 held: the gems taken first are given back and nothing is granted.
        var result = await store.ManageUserResources(Purchase());

        // The refusal comes from the crown burn, the second payment.
        Assert.Equal("SR_Store_BlockchainItemsBurnFailed", result.ErrorCode);
        // The 4 gems taken earlier in the attempt are back: 10 again.
        Assert.Equal(10, await DbItem(accountId, gem));
        Assert.Equal(1, await Balance(accountId, crownToken));
        Assert.Equal(0, await DbItem(accountId, ore));
        Assert.False(await program.WithGame(db => db.AccountWeapons.AnyAsync(x => x.AccountId == accountId)));
        // A failed transaction writes no purchase counters.
        Assert.False(await program.WithGame(db => db.PlayerPurchases.AnyAsync(x => x.AccountId == accountId)));
        // The failed attempt is still in the ledger.
        var ledger = await Ledger(accountId);
        Assert.Single(ledger.Select(x => x.TransactionId).Distinct());
        Assert.Equal(EnumTransactionStatus.Failed, ledger[0].Transaction.Status);
        // The gem payment is marked failed too, even though it went through before being given
        // back.
        Assert.Equal(new[] { (EnumOperationType.ItemPayment, gem, EnumOperationStatus.Failed), (EnumOperationType.ItemPayment, "Crown", EnumOperationStatus.Failed) },
            ledger.Select(x => (x.Type, x.Item, x.Status)));

        // While another holder has the account's store lock, the transaction is refused.
        var lockKey = Locks.RedisKeyCreator.GetLockAccountStoreService(accountId);
        // Takes the account's store lock from outside, with the same factory and key.
        await using (var held = await program.Get<RedLockFactory>().CreateLockAsync(lockKey, TimeSpan.FromSeconds(30)))
        {
            Assert.True(held.IsAcquired);
            Assert.Equal("SR_ResourceLocked", (await store.ManageUserResources(Purchase())).ErrorCode);
        }
        // Still one transaction: the refused call wrote nothing to the ledger.
        Assert.Single((await Ledger(accountId)).Select(x => x.TransactionId).Distinct());

        // Once the lock is free, the next transaction of the same scope is committed.
        var paid = StoreDto(accountId);
        paid.ToBurn.Items.Add(new GameItemsDto { item_name = gem, amount = 4 });
        // A gem-only payment needs no crowns and passes: 10 − 4 = 6.
        Assert.False((await store.ManageUserResources(paid)).IsError());
        Assert.Equal(6, await DbItem(accountId, gem));
    }

    // ------------------------------------------------------------------ ManageStoreServicePrice

    [Fact]
    public async Task ManageStoreServicePriceTakesAPricePoolAndRefusesAnUnpaidReceipt()
    {
        var g = Guid.NewGuid().ToString("N")[..8];
        string gem = "Gem" + g, pool = "Price" + g;
        var crownToken = await CrownToken();
        // The pool: Android 5 gems, an empty platform 1 gem, iOS 100 gems, and ALL $2. At 100
        // crowns a dollar, $2 is 200 crowns, or 2 CRT.
        var version = await program.AddTables(
            Table<GameItem>(Item(gem), Item("Crown")),
            Table<Prices>(
                new { ID = pool, Platform = "Android", PriceType = "item", ItemID = gem, Amount = 5 },
                new { ID = pool, Platform = "", PriceType = "item", ItemID = gem, Amount = 1 },
                new { ID = pool, Platform = "IOs", PriceType = "item", ItemID = gem, Amount = 100 },
                new { ID = pool, Platform = "ALL", PriceType = "crypto", ItemID = "USD", Amount = 2 }),
            Table<ConstantsDto>(new { Key = "dollar_crown_exchange_rate", Value = 100 }));
        var accountId = await NewAccount();
        await Save(new AccountItem { AccountId = accountId, ItemId = gem, Quantity = 10 });
        verko.SetTokenBalance(accountId, crownToken, 5);

        var (scope, store) = await Store(version);
        using var _ = scope;

        // No receipt: the pool's Android and all-platform prices are paid, the USD price in crowns.
        var dto = StoreDto(accountId);
        // The payment itself happens in ManageUserResources on the next line.
        Assert.Null((await store.ManageStoreServicePrice(dto, new PriceDto(), pool, EnumPlatform.Android, "127.0.0.1")).ErrorCode);
        Assert.Null((await store.ManageUserResources(dto)).ErrorCode);
        // 10 − 5 − 1 = 4 gems. The iOS row is not charged.
        Assert.Equal(4, await DbItem(accountId, gem));
        // 5 − 2 = 3 CRT.
        Assert.Equal(3, await Balance(accountId, crownToken));
        // The burn is recorded with the pool id as its item.
        Assert.Contains(await Ledger(accountId), x => x.Type == EnumOperationType.BurnExecute && x.Item == pool);
        Assert.Equal("SR_GameDataMissingError", (await store.ManageStoreServicePrice(StoreDto(accountId), new PriceDto(), null, EnumPlatform.Android, "127.0.0.1")).ErrorCode);

        // A receipt the store does not confirm as paid is refused, and the attempt is recorded.
        var txId = "GPA." + g;
        // Builds an Android-store receipt: the purchase JSON and a signature form the Payload,
        // which is wrapped again with the product id.
        var payload = JsonConvert.SerializeObject(new { json = JsonConvert.SerializeObject(new { orderId = txId, packageName = "test.app", productId = "pack1", purchaseToken = txId }), signature = "sig" });
        var receipt = JsonConvert.SerializeObject(new { productID = "pack1", receipt = JsonConvert.SerializeObject(new { Payload = payload, TransactionID = txId }) });
        var paid = StoreDto(accountId);
        var price = new PriceDto { Receipt = receipt, ReceiptCurrency = "EUR", ReceiptSpentAmount = 4.99m };

        Assert.Equal("SR_Store_ReceiptInvalid", (await store.ManageStoreServicePrice(paid, price, pool, EnumPlatform.Android, "127.0.0.1")).ErrorCode);
        // After the refusal, the DTO holds no receipt and no price pools.
        Assert.Null(paid.Receipt);
        Assert.Empty(paid.PricePools);
        // The attempt is found by the transaction id taken from the receipt.
        var recorded = await program.WithGame(db => db.IAPTransactions.SingleAsync(x => x.ExternalTransactionId == txId));
        Assert.Equal((EnumPlatform.Android, "EUR", 4.99m, receipt), (recorded.PlatformType, recorded.Currency, recorded.CurrencyAmount, recorded.Receipt));
        // Status is stored as an int, so the enum is cast to compare.
        Assert.NotEqual((int)EnumReceiptValidationStatus.Successful, recorded.Status);
    }
}
