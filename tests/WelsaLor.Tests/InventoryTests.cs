/*
 * Seeds game-data tables from anonymous row objects and adds player accounts, then checks
 * GameInventoryService. The checks cover the item catalogue, a player's items merged from database
 * rows and on-chain token balances, and reward-pool rolls. GameSeed.Table turns rows into the CSV
 * that AddTables loads into a new game-data version, and GameScope opens a service scope on that
 * version. The inventory test also writes shared blockchain-item rows and balances in the chain
 * client, and in a finally block removes the rows it added.
 */
using System.Globalization;
using System.Reflection;
using Common.Data.Entities.GameContext;
using Common.Dto.GameData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using VerkoSdk;
using WelsaLor.Data.Entities;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// Seeding shared by the inventory, character and weapon tests: game-data tables written from
/// row objects, and player accounts.
/// </summary>
public static class GameSeed
{
    /// <summary>
    /// The table of T (its TableName) as CSV: every property of T is a column, a row gives the
    /// columns it names and the rest take the type's default.
    /// </summary>
    public static (string Key, string Csv) Table<T>(params object[] rows)
    {
        // Only writable properties become columns. The header and every row use this one list, so
        // cells line up with their names.
        var columns = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
        string Cell(PropertyInfo column, object row)
        {
            // Reads the row's property with the same name; an anonymous row that lacks it yields
            // null.
            var value = row.GetType().GetProperty(column.Name)?.GetValue(row);
            // A missing non-nullable value type takes its default, so an omitted IsTradable is
            // written as False. Nullable and reference columns stay null, which Convert.ToString
            // writes as an empty cell.
            if (value == null && column.PropertyType.IsValueType && Nullable.GetUnderlyingType(column.PropertyType) == null)
                value = Activator.CreateInstance(column.PropertyType);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        var header = string.Join(",", columns.Select(x => x.Name));
        // T must declare a static TableName field; without one GetField returns null and this line
        // throws.
        var key = (string)typeof(T).GetField("TableName")!.GetValue(null)!;
        return (key, TestGameData.Csv(header, header, rows.Select(r => string.Join(",", columns.Select(c => Cell(c, r)))).ToArray()));
    }

    /// <summary>A new player account row; returns its id.</summary>
    public static async Task<string> Account(this ProgramFixture program, Action<PlayerAccount> setup = null)
    {
        // The setup action runs before the insert, so the fields it changes are saved with the
        // row.
        var account = PlayerAccount.New("acc-" + Guid.NewGuid().ToString("N"));
        setup?.Invoke(account);
        await program.WithGame(db => { db.PlayerAccounts.Add(account); return db.SaveChangesAsync(); });
        return account.AccountId;
    }

    /// <summary>
    /// For example "Sft-" followed by the first 12 hex characters of a new Guid.
    /// </summary>
    public static string Id(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..12];
}

[Collection("Program")]
public class InventoryTests
{
    private readonly ProgramFixture program;

    public InventoryTests(ProgramFixture program) => this.program = program;

    [Fact]
    public async Task CatalogueAndPlayerItemsJoinDatabaseAndChainWithCrownsAsCrtTimes100()
    {
        var sft = GameSeed.Id("Sft");
        var sftToken = GameSeed.Id("SFT");
        var version = await program.AddTables(GameSeed.Table<GameItem>(
            new { ItemID = "Gem", NameID = "gem_name", Category = "Currency" },
            new { ItemID = "Crown", NameID = "crown_name", Category = "Currency", IsTradable = true },
            new { ItemID = sft, NameID = "sft_name", Category = "Currency" },
            new { ItemID = "Gun", NameID = "gun_name", Category = "Weapons" },
            new { ItemID = "Empty", NameID = "empty_name", Category = "Currency" }));
        // A subscription ending tomorrow makes the account VIP, which adds the golden name-colour
        // item to its full listing.
        var vip = await program.Account(a => a.VIPSubscriptionEndDate = DateTime.UtcNow.AddDays(1));
        var (crt, crownAdded) = await program.WithGame(async db =>
        {
            // Empty is held with quantity 0, which the listings and UserHasItem treat as not held.
            db.AccountItems.AddRange(new AccountItem { AccountId = vip, ItemId = "Gem", Quantity = 7 },
                new AccountItem { AccountId = vip, ItemId = "Gun", Quantity = 1 },
                new AccountItem { AccountId = vip, ItemId = "Empty", Quantity = 0 });
            db.BlockchainItems.Add(new BlockchainItem { ItemId = sft, TokenId = sftToken, Collection = "COL" });
            // Crown is the one on-chain item shown scaled; its row is shared, so it is removed
            // again at the end when this test added it.
            var crown = await db.BlockchainItems.FindAsync("Crown");
            // Records whether this test created the shared Crown row, so the cleanup removes only
            // a row it added.
            var added = crown == null;
            if (added)
                db.BlockchainItems.Add(crown = new BlockchainItem { ItemId = "Crown", TokenId = GameSeed.Id("CRT"), Collection = "COL" });
            await db.SaveChangesAsync();
            return (crown.TokenId, added);
        });
        var verko = program.Get<VerkoClient>();
        // Crown's 2.5 tokens are listed as 2.5 × 100 = 250. The sft balance of 3 is listed
        // unscaled, and the token with no item mapping is not listed at all.
        verko.SetTokenBalance(vip, crt, 2.5m);
        verko.SetTokenBalance(vip, sftToken, 3);
        verko.SetTokenBalance(vip, GameSeed.Id("UNMAPPED"), 9);

        try
        {
            using var scope = await program.GameScope(version);
            var inventory = scope.ServiceProvider.GetRequiredService<GameInventoryService>();

            Assert.Equal(new[] { "Gun" }, (await inventory.GetAllGameItems("Weapons")).Select(x => x.Id));
            var all = await inventory.GetAllGameItems();
            // All five catalogue rows, whatever their category.
            Assert.Equal(5, all.Count);
            Assert.Contains(all, x => x.Id == "Crown" && x.IsTradable && x.ItemCategory == "Currency" && x.ItemName == "crown_name");

            var items = (await inventory.GetUserItems(vip, "Currency")).Data.ToDictionary(x => x.Name, x => x.Quantity);
            // Gun is in another category and Empty holds 0, so neither appears. The VIP item is
            // added with quantity 1.
            Assert.Equal(new Dictionary<string, decimal> { ["Gem"] = 7, ["Crown"] = 250, [sft] = 3, ["PlayerProfile_NameColor_Golden"] = 1 }, items);
            // Without the chain only database items are listed, and the VIP cosmetic is not added.
            var offChain = (await inventory.GetUserItems(vip, null, getBlockchainItems: false)).Data;
            // Sorted so the comparison doesn't depend on listing order; Empty is left out here
            // too.
            Assert.Equal(new[] { "Gem", "Gun" }, offChain.Select(x => x.Name).Order());

            // A player the chain does not know fails the on-chain read.
            var stranger = await program.Account();
            // The chain read fails for an account it has no balances for.
            Assert.Equal("SR_GetUserItemsFailed", (await inventory.GetUserItems(stranger, "Currency")).ErrorCode);

            // UserHasItem: database and chain quantities, none held, unknown item.
            Assert.True((await inventory.UserHasItem(vip, "Gem")).Data);
            // A single-item read applies the same ×100 scaling as the list.
            Assert.Equal(250, (await inventory.GetUserItem(vip, "Crown")).Data.Quantity);
            Assert.True((await inventory.UserHasItem(vip, "Crown")).Data);
            Assert.False((await inventory.UserHasItem(vip, "Empty")).Data);
            // An id missing from the catalogue is an error, not a false.
            Assert.Equal("SR_ItemNotFound", (await inventory.UserHasItem(vip, "Nothing")).ErrorCode);
        }
        finally
        {
            await program.WithGame(db =>
            {
                // The sft mapping is always removed; Crown only when this test created it.
                db.BlockchainItems.RemoveRange(db.BlockchainItems.Where(x => x.ItemId == sft || (crownAdded && x.ItemId == "Crown")));
                return db.SaveChangesAsync();
            });
        }
    }

    [Fact]
    public async Task RewardPoolRollsNestedPoolsScaledByTheRolledAmountAndMergesResults()
    {
        // Chest rolls each entry: pool Gems with amount 3 and weapon Gun_1 with amount 1. Gems
        // chooses one, and Coal's chance of 0 leaves only Gem with amount 2.
        var version = await program.AddTables(GameSeed.Table<RewardPool>(
            new { ID = "Chest", RNGMethod = "roll_each", RewardType = "pool", RewardID = "Gems", AmountMin = 3, AmountMax = 3, Chance = 100 },
            new { ID = "Chest", RNGMethod = "roll_each", RewardType = "weapon", RewardID = "Gun_1", AmountMin = 1, AmountMax = 1, Chance = 100 },
            new { ID = "Gems", RNGMethod = "choose_one", RewardType = "item", RewardID = "Coal", AmountMin = 1, AmountMax = 1, Chance = 0 },
            new { ID = "Gems", RNGMethod = "choose_one", RewardType = "item", RewardID = "Gem", AmountMin = 2, AmountMax = 2, Chance = 100 },
            new { ID = "Odd", RNGMethod = "roll_all", RewardType = "item", RewardID = "Gem", AmountMin = 1, AmountMax = 1, Chance = 100 },
            new { ID = "Broken", RNGMethod = "roll_each", RewardType = "pool", RewardID = "Odd", AmountMin = 1, AmountMax = 1, Chance = 100 }));
        using var scope = await program.GameScope(version);
        var inventory = scope.ServiceProvider.GetRequiredService<GameInventoryService>();

        // Rolled twice: Gem 2 × 3 × 2 = 12 and Gun_1 2 × 1 = 2, with equal rewards merged into one
        // entry each.
        var roll = await inventory.GetRandomPoolItemsByPoolName("Chest", 2);
        Assert.False(roll.IsError, roll.Message);
        Assert.Equal(new[] { ("Gem", 12m), ("Gun_1", 2m) }, roll.Data.Select(x => (x.PoolItem.RewardID, x.Amount)).OrderBy(x => x.RewardID));
        // With the extra argument 5, Gem's 2 from a single roll becomes 10.
        Assert.Equal(new[] { ("Gem", 10m) }, (await inventory.GetRandomPoolItemsByPoolName("Gems", 1, 5)).Data.Select(x => (x.PoolItem.RewardID, x.Amount)));

        // A missing pool, and an unknown RNG method anywhere in the tree, make the roll an error.
        Assert.Equal("Missing pool items: None", (await inventory.GetRandomPoolItemsByPoolName("None", 1)).Message);
        // Broken nests Odd, whose roll_all method fails the whole roll, and the message names that
        // method.
        var broken = await inventory.GetRandomPoolItemsByPoolName("Broken", 1);
        Assert.True(broken.IsError);
        Assert.Contains("roll_all", broken.Message);
    }
}
