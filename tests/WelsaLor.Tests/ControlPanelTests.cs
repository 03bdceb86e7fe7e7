/*
 * Integration tests run the control panel back end beside the game API and call its admin scripts
 * directly through ScriptsService. Setup writes a weapon table into a new game-data version, pins
 * a control panel scope to that version and adds a bare player account to the game database. The
 * Weapons helper then invokes the script as the operator manager. Tests check either the granted
 * AccountWeapons and the single transaction recording them, or that each bad request returns an
 * error and writes nothing.
 */
using Common;
using Common.Abstraction.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using WelsaLor.Data;
using WelsaLor.Data.Entities;
using WelsaLor_ControlPanel_Backend.Services;

namespace WelsaLor.Tests;

/// <summary>
/// Starts the control panel back end (its own Program) once, on the same servers as the game API.
/// </summary>
public class ControlPanelFixture : WebApplicationFactory<WelsaLor_ControlPanel_Backend.Program>
{
}

// In the game API's collection: the API starts first and makes the schemas.
[Collection("Program")]
public class ControlPanelTests : IClassFixture<ControlPanelFixture>
{
    private readonly ProgramFixture program;
    private readonly ControlPanelFixture controlPanel;

    public ControlPanelTests(ProgramFixture program, ControlPanelFixture controlPanel)
    {
        this.program = program;
        this.controlPanel = controlPanel;
    }

    /// <summary>
    /// A 32-hex-digit GUID without hyphens, used for accounts and collection names so runs sharing
    /// the database do not collide.
    /// </summary>
    private static string Id() => Guid.NewGuid().ToString("N");

    // A control panel scope reading a game-data version with one weapon collection of star levels
    // 1 to 4 (ids "{collection}_{star}") and one weapon of another collection; a new account.
    private async Task<(IServiceScope Scope, ScriptsService Scripts, string Account, string Collection)> Setup()
    {
        var collection = "col_" + Id();
        const string header = "WeaponType,CollectionID,StarLevel,IsNFT,DamageIncrease,StatType,StatValue,FusePriceID,FuseRewardPoolID,FuseItemCount,DismantleRewardPoolID,SacrificeXPMultiplier,NameID,DescriptionID,ID,ImageName,TokenID,NFTName";
        const string types = "string,string,int,bool,decimal,string,decimal,string,string,int,string,decimal,string,string,string,string,string,string";
        string Row(string col, int star) => $"Sword,{col},{star},false,0,,,,,,,1,name,desc,{col}_{star},image,,";
        // Four rows of the test collection with star levels 1 to 4, plus one star-2 weapon in
        // another collection that no request names.
        var version = await program.AddTables((Common.Dto.GameData.Weapon.Data.TableName, TestGameData.Csv(header, types,
            Row(collection, 1), Row(collection, 2), Row(collection, 3), Row(collection, 4), Row("other_" + Id(), 2))));
        (await program.GameScope(version)).Dispose();

        var scope = controlPanel.Services.CreateScope();
        // Pins this scope's game-data reads to the new version, passed as both arguments, so the
        // script sees the seeded weapons.
        scope.ServiceProvider.GetRequiredService<IGameDataService>().SetCustomGameDataVersion(version, version);
        var account = Id();
        var gameContext = scope.ServiceProvider.GetRequiredService<GameContext>();
        gameContext.PlayerAccounts.Add(new PlayerAccount { AccountId = account, Nickname = account, UtcCreated = DateTime.UtcNow });
        await gameContext.SaveChangesAsync();
        return (scope, scope.ServiceProvider.GetRequiredService<ScriptsService>(), account, collection);
    }

    /// <summary>
    /// Looks the script up by name and passes the account, the operator name manager and the
    /// payload. A string payload goes through unchanged, so malformed JSON can be sent; anything
    /// else is serialized with Newtonsoft.Json.
    /// </summary>
    private static Task<VerkoSdk.OperationResult> Weapons(ScriptsService scripts, string account, object data) =>
        scripts.ScriptList.Single(x => x.Name == "Weapons").Function(
            new ScriptsService.ScriptFunctionParams(account, "manager", data as string ?? JsonConvert.SerializeObject(data)));

    [Fact]
    public void ListsTheAdminScripts()
    {
        using var scope = controlPanel.Services.CreateScope();
        // Exactly one script is registered.
        var script = Assert.Single(scope.ServiceProvider.GetRequiredService<ScriptsService>().ScriptList);
        Assert.Equal(("Weapons", "It'll reward you random weapons", typeof(ScriptsService.WeaponsScriptData)), (script.Name, script.Desc, script.FuncType));
    }

    [Fact]
    public async Task WeaponsScriptGrantsRandomWeaponsOfTheCollectionInOneTransaction()
    {
        var (scope, scripts, account, collection) = await Setup();
        using var _ = scope;

        // Only stars 2 and 3 of the test collection qualify, so the other collection's star-2
        // weapon must never be picked.
        var result = await Weapons(scripts, account, new { count = 6, minStarLevel = 2, maxStarLevel = 3, weaponCollection = collection });

        Assert.False(result.IsError, result.Message);
        var db = scope.ServiceProvider.GetRequiredService<GameContext>();
        var weapons = await db.AccountWeapons.Where(x => x.AccountId == account).ToListAsync();
        Assert.Equal(6, weapons.Count);
        Assert.All(weapons, x => Assert.Contains(x.GameDataId, new[] { collection + "_2", collection + "_3" }));
        // All six grants share one transaction, typed as manual control panel management, with the
        // account in Param1 and the operator in Param2.
        var transaction = Assert.Single(await db.Transactions.Include(x => x.Operations).Where(x => x.AccountId == account).ToListAsync());
        Assert.Equal((EnumTransactionType.ManualCPUserManagement, EnumTransactionStatus.Success, account, "manager"),
            (transaction.Type, transaction.Status, transaction.Param1, transaction.Param2));
        Assert.Equal(6, transaction.Operations.Count(x => x.Type == EnumOperationType.RewardWeapon));
    }

    [Fact]
    public async Task WeaponsScriptChecksRefuseBadRequests()
    {
        var (scope, scripts, account, collection) = await Setup();
        using var _ = scope;
        object Data(int count = 1, int min = 1, int max = 4, string col = null) =>
            new { count, minStarLevel = min, maxStarLevel = max, weaponCollection = col ?? collection };

        // The cases are an unknown account, counts of 0 and 101, min above max, an unknown
        // collection, and stars outside the collection's range of 1 to 4. The last case is
        // truncated JSON, where only the error flag is checked.
        foreach (var (who, data, message) in new[]
                 {
                     (Id(), Data(), "Account doesn't exist"),
                     (account, Data(count: 0), "Count is outside"),
                     (account, Data(count: 101), "Count is outside"),
                     (account, Data(min: 3, max: 2), "Min star level cannot be bigger"),
                     (account, Data(col: "col_" + Id()), "Weapons not found"),
                     (account, Data(min: 5, max: 6), "Star levels are outside possible boundaries of 1 and 4"),
                     (account, "{\"count\": 1,", null),
                 })
        {
            var result = await Weapons(scripts, who, data);
            Assert.True(result.IsError, message);
            if (message != null)
                Assert.StartsWith(message, result.Message);
        }

        // None of the refused requests may leave a weapon or a transaction behind for the account.
        var db = scope.ServiceProvider.GetRequiredService<GameContext>();
        Assert.False(await db.AccountWeapons.AnyAsync(x => x.AccountId == account));
        Assert.False(await db.Transactions.AnyAsync(x => x.AccountId == account));
    }
}
