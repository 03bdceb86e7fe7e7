/*
 * Tests for the settings service and the currency exchange, run against the shared program
 * fixture. Each check resolves its service in a fresh scope. Settings are written straight to
 * GameAssets rows through the game database. Cache entries are then removed so the next read
 * reaches the database. Rows a test changes are put back in a finally block. The exchange tests
 * read their rate from game data versions the test adds, and the CRT price from a host whose
 * configuration sets the price.
 */
using Microsoft.Extensions.Caching.Memory;
using Common.Dto.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor.Services;

namespace WelsaLor.Tests;

/// <summary>
/// Game settings and access lists (GameAssets rows, read through the program's memory cache, whose
/// entries the tests let run out by removing them) and the currency exchange.
/// </summary>
[Collection("Program")]
public class SettingsTests
{
    /// <summary>
    /// Shared by every test in the "Program" collection, along with its database and memory cache,
    /// so tests use Guid-unique keys or restore what they change.
    /// </summary>
    private readonly ProgramFixture program;

    public SettingsTests(ProgramFixture program) => this.program = program;

    /// <summary>Runs the action with the program's settings service, a new scope each call.</summary>
    private Task<T> Settings<T>(Func<GameSettingService, Task<T>> action) =>
        program.InScope(sp => action(sp.GetRequiredService<GameSettingService>()));

    /// <summary>The cache entries of the given keys run out, as they do after their time.</summary>
    private void Expire(params string[] cacheKeys)
    {
        // The IMemoryCache comes from the program's root provider, so removing a key affects every
        // later scope.
        foreach (var key in cacheKeys)
            program.Get<IMemoryCache>().Remove(key);
    }

    /// <summary>Sets the rows' data (null removes a row) and returns the data they had.</summary>
    private Task<Dictionary<string, string>> SetAssets(Dictionary<string, string> rows) => program.WithGame(async db =>
    {
        // Holds each key's previous data, or null where no row existed. Passing the result back to
        // SetAssets therefore restores the old state, and those nulls delete rows the test added.
        var before = new Dictionary<string, string>();
        foreach (var (key, data) in rows)
        {
            var row = await db.GameAssets.FindAsync(key);
            before[key] = row?.Data;
            // A missing row with null data needs no change, so none of the three branches runs.
            if (row != null && data == null)
                db.GameAssets.Remove(row);
            else if (row == null && data != null)
                db.GameAssets.Add(new GameAssets { Key = key, Data = data });
            else if (row != null)
                row.Data = data;
        }

        // One save commits every row change together.
        await db.SaveChangesAsync();
        return before;
    });

    [Fact]
    public async Task GameSettingsAndWebGlSettingsAreReadAndWritten()
    {
        // The Guid suffix keeps the key from matching any row or cache entry left by other tests.
        var key = "Test_Setting_" + Guid.NewGuid().ToString("N");
        // This read caches the missing result that the next assertion sees.
        Assert.Null(await Settings(s => s.GetStringValue(key)));
        await SetAssets(new() { [key] = "value" });
        // A missing row stays cached until its entry runs out; keys are matched without regard to case.
        Assert.Null(await Settings(s => s.GetStringValue(key)));
        // The cache key uses the lower-cased key, so removing this one entry also serves the
        // upper-case read that follows.
        Expire($"GetGameSettings_{key.ToLower()}");
        Assert.Equal("value", await Settings(s => s.GetStringValue(key.ToUpper())));
        // Both casings find the same row, and Key comes back exactly as stored.
        Assert.Equal((key, "value"), await Settings(async s => ((await s.GetGameSettings(key.ToLower()))!.Key, (await s.GetGameSettings(key))!.Data)));

        var model = new WebGlSettings { ProductName = "Game " + key, BuildUrl = "https://builds.example/" + key, ProductVersion = "1.2.3", Width = 1280, Height = 720 };
        // The read below only sees the new model after the "web_gl_settings" entry is removed.
        Assert.True(await Settings(s => s.SetWebGlSettings(model)));
        Expire("web_gl_settings");
        var read = await Settings(s => s.GetWebGlSettings());
        Assert.Equal((model.ProductName, model.BuildUrl, model.ProductVersion, 1280, 720), (read!.ProductName, read.BuildUrl, read.ProductVersion, read.Width, read.Height));
    }

    [Fact]
    public async Task ServerIpAndReleaseWhiteListsAreReadAndWritten()
    {
        // Each entry ends in a Guid, so the first add returns true and the repeat returns false.
        var ips = Enumerable.Range(0, 2).Select(_ => $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}-{Guid.NewGuid():N}").ToArray();
        Assert.True(await Settings(s => s.AddToServerIpWhiteList(ips[0])));
        Assert.False(await Settings(s => s.AddToServerIpWhiteList(ips[0])));
        Assert.True(await Settings(s => s.AddToServerIpWhiteList(ips[1])));
        Expire("server_ip_wl");
        // Superset, not equality, because the shared list may already hold entries from other
        // tests.
        Assert.Superset(ips.ToHashSet(), await Settings(s => s.GetServerIpWhiteList()));
        var stored = await program.WithGame(db => db.GameAssets.SingleAsync(x => x.Key == "server_ip_wl"));
        // The stored text keeps both entries adjacent, in the order they were added, separated by
        // a comma.
        Assert.Contains($"{ips[0]},{ips[1]}", stored.Data);

        // Saved so the finally block can restore the release list.
        var original = await Settings(s => s.GetWhiteList(false));
        var hashes = new HashSet<string> { "hash-" + Guid.NewGuid(), "hash-" + Guid.NewGuid() };
        try
        {
            // The lambda returns 0 only because Settings needs a Task<T>.
            await Settings(async s => { await s.SetWhiteList(hashes); return 0; });
            // SetEquals shows that SetWhiteList replaces the list rather than adding to it.
            Assert.True(hashes.SetEquals(await Settings(s => s.GetWhiteList(false))));
        }
        finally
        {
            await Settings(async s => { await s.SetWhiteList(original!); return 0; });
        }
    }

    /// <summary>Allowed tokens as stored; they read back with every field.</summary>
    private const string Tokens = "[{\"tokenId\":\"CRT-test\",\"decimals\":18},{\"tokenId\":\"SFT-test\"}]";

    [Fact]
    public async Task BlockByIpAllowedIpsAndAllowedTokensAreRead()
    {
        var keys = new[] { "is_block_by_ip_available", "available_ips", "allowed_tokens", "allowed_staked_tokens" };
        var ip = $"192.0.2.{Random.Shared.Next(1, 255)}";
        // The previous data of the four rows, restored in the finally block.
        var before = await SetAssets(new()
        {
            ["is_block_by_ip_available"] = "true", ["available_ips"] = $"[\"{ip}\",\"198.51.100.7\"]",
            ["allowed_tokens"] = Tokens, ["allowed_staked_tokens"] = ""
        });
        try
        {
            Expire(keys);
            // Worked case: "true" gives true, the two-address JSON array reads back as two
            // addresses, the tokens serialize back to the stored text, and an empty string gives
            // zero staked tokens.
            Assert.Equal((true, $"{ip},198.51.100.7", Tokens, 0), await Settings(async s =>
                (await s.IsBlockByIpAvailable(), string.Join(',', await s.GetAllowedIpAddresses()), JsonConvert.SerializeObject(await s.GetAllowedTokens()), (await s.GetAllowedStakedTokens()).Count)));

            // Only the exact text "true" turns blocking on; a missing list reads empty.
            await SetAssets(new() { ["is_block_by_ip_available"] = "True", ["available_ips"] = null, ["allowed_staked_tokens"] = "[{}]" });
            Expire(keys);
            // "[{}]" is one empty token object, so the count is 1.
            Assert.Equal((false, 0, 1), await Settings(async s =>
                (await s.IsBlockByIpAvailable(), (await s.GetAllowedIpAddresses()).Count, (await s.GetAllowedStakedTokens()).Count)));
        }
        finally
        {
            // Expiring after restoring keeps later tests from reading values cached by this test.
            await SetAssets(before);
            Expire(keys);
        }
    }

    [Fact]
    public async Task UsdIsChangedToCrownsByTheGameDataRate()
    {
        // The Constants table sets dollar_crown_exchange_rate to 20. The second version has no
        // such key.
        var version = await program.AddTables(("Constants", TestGameData.Csv("Key,Value", "string,decimal", "dollar_crown_exchange_rate,20")));
        var noRate = await program.AddTables(("Constants", TestGameData.Csv("Key,Value", "string,decimal", "other,1")));
        using (var scope = await program.GameScope(version))
        {
            var exchange = scope.ServiceProvider.GetRequiredService<CurrExchangeService>();
            // With rate 20: ToCrowns("EUR", 5) gives 5 × 20 = 100, the same as a USD amount would,
            // and 0.125 × 20 gives 2.5.
            Assert.Equal((20m, 100m, 2.5m), (await exchange.GetUsdToCrownsRate(), await exchange.ToCrowns("EUR", 5), await exchange.ToCrowns("USD", 0.125m)));
        }

        using (var scope = await program.GameScope(noRate))
            await Assert.ThrowsAsync<KeyNotFoundException>(() => scope.ServiceProvider.GetRequiredService<CurrExchangeService>().ToCrowns("USD", 1));
    }

    [Fact]
    public async Task CrtPriceComesFromThePriceApiIsCachedAndTheLastPriceIsKeptWhenTheApiFails()
    {
        const string cacheKey = "CurrExchangeService_CRT_USD";
        // Prices come from this host's IConfiguration, so writing prices[token] changes what the
        // price API returns.
        var standIn = await SingularStandInHost.Start(program);
        var prices = standIn.Services.GetRequiredService<IConfiguration>();
        // The price key is built from the program's CROWN_TOKEN setting.
        var token = $"TokenPrices:{program.Get<IConfiguration>()["CROWN_TOKEN"]}";
        var original = prices[token];
        try
        {
            // One scope and one service instance for the first checks, so the instance keeps its
            // last price between calls.
            using var scope = program.Services.CreateScope();
            var exchange = scope.ServiceProvider.GetRequiredService<CurrExchangeService>();
            Expire(cacheKey);
            prices[token] = "0.0321";
            Assert.Equal(0.0321m, await exchange.GetCrtToUsd());
            prices[token] = "0.045";
            // The new price is not seen while the cached 0.0321 remains.
            Assert.Equal(0.0321m, await exchange.GetCrtToUsd());
            Expire(cacheKey);
            Assert.Equal(0.045m, await exchange.GetCrtToUsd());
            // With the price removed the lookup fails, and this instance returns its last price,
            // 0.045.
            prices[token] = null;
            Expire(cacheKey);
            Assert.Equal(0.045m, await exchange.GetCrtToUsd());

            // A new service has no last price: a failed lookup gives 0.
            Expire(cacheKey);
            Assert.Equal(0m, await program.InScope(sp => sp.GetRequiredService<CurrExchangeService>().GetCrtToUsd()));
        }
        finally
        {
            // Restore the price and drop the cached value for other tests.
            prices[token] = original;
            Expire(cacheKey);
        }
    }
}
