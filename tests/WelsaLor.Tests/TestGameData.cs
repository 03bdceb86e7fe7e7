using Common.Abstraction.Services;
using Common.Data;
using Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelsaLor.Data;

namespace WelsaLor.Tests;

/// <summary>
/// Game-data input for tests: tables stored as CSV text (a header row, a type row, then data rows)
/// under a game-data version of the test's own, as GameDataRepository reads them.
/// </summary>
public static class TestGameData
{
    public const string BaseVersion = "test-base";

    /// <summary>
    /// A table's CSV text from its header, type row and data rows.
    /// </summary>
    public static string Csv(string header, string types, params string[] rows) =>
        string.Join("\n", new[] { header, types }.Concat(rows));

    /// <summary>
    /// Stores the tables under a new version and returns that version.
    /// </summary>
    public static async Task<string> AddTables(this ProgramFixture program, params (string Key, string Csv)[] tables)
    {
        var version = "test-" + Guid.NewGuid().ToString("N");
        await program.AddTables(version, tables);
        return version;
    }

    public static async Task AddTables(this ProgramFixture program, string version, params (string Key, string Csv)[] tables)
    {
        using var scope = program.Services.CreateScope();
        var gameDataContext = scope.ServiceProvider.GetRequiredService<GameDataContext>();
        foreach (var (key, csv) in tables)
            gameDataContext.GameDatas.Add(new GameData { Key = key, Version = version, Value = csv, UtcModified = DateTime.UtcNow, UtcUpdatedBySource = DateTime.UtcNow });
        await gameDataContext.SaveChangesAsync();
    }

    /// <summary>
    /// A scope of the program whose game-data service reads the given version (game data and
    /// localization). A game version row for this API version is made first if none exists, since
    /// the game-data service needs one outside a request.
    /// </summary>
    public static async Task<IServiceScope> GameScope(this ProgramFixture program, string version)
    {
        using (var setup = program.Services.CreateScope())
        {
            var gameContext = setup.ServiceProvider.GetRequiredService<GameContext>();
            if (!await gameContext.GameVersions.AnyAsync(x => x.ApiVersion == "1.0"))
            {
                gameContext.GameVersions.Add(new GameVersion { Version = "1.0.0", Environment = "test", ApiVersion = "1.0", GameDataVersion = BaseVersion, LocalizationVersion = BaseVersion, IsEnabled = true });
                await gameContext.SaveChangesAsync();
            }
        }

        var scope = program.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IGameDataService>().SetCustomGameDataVersion(version, version);
        return scope;
    }
}
