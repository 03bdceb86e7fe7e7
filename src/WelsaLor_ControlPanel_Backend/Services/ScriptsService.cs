/*
 * Runs named control-panel scripts that grant game resources to a player account. ScriptList pairs
 * each script's name, description and JSON parameter type with its delegate, so a caller can
 * choose a script and pass raw JSON. The weapons script validates its parameters against the
 * account table and the weapon game data, draws random weapons, and sends one reward request
 * through the store service. The outcome comes back as an OperationResult rather than an
 * exception.
 */
using WelsaLor.Data;
using WelsaLor.Services;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using static Common.Dto.GameData.Weapon;
using Common.Dto.Store;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using VerkoSdk;

namespace WelsaLor_ControlPanel_Backend.Services;

public class ScriptsService
{
    private readonly GameContext gameContext;
    private readonly StoreService storeService;
    private readonly IGameDataService gameDataService;
    private readonly ILogger<ScriptsService> logger;


    /// <summary>
    /// Carries the target account, the acting manager account and the raw JSON that the script
    /// deserializes.
    /// </summary>
    public record struct ScriptFunctionParams(string accountId, string managerAccountId, string scriptData);

    /// <summary>
    /// FuncType names the class that the Function deserializes scriptData into.
    /// </summary>
    public record Script(string Name, string Desc, Type FuncType,
        Func<ScriptFunctionParams, Task<OperationResult>> Function);

    public readonly List<Script> ScriptList;


    /// <summary>
    /// Chains to the parameterless constructor first, so ScriptList is filled before the services
    /// are assigned.
    /// </summary>
    public ScriptsService(GameContext gameContext, StoreService storeService, IGameDataService gameDataService,
        ILogger<ScriptsService> logger) :
        this()
    {
        this.gameContext = gameContext;
        this.storeService = storeService;
        this.gameDataService = gameDataService;
        this.logger = logger;
    }


    public ScriptsService()
    {
        ScriptList = new()
        {
            new Script(Name: "Weapons", Desc: "It'll reward you random weapons",
                FuncType: typeof(WeaponsScriptData), Function: WeaponsScript),
        };
    }

    public class WeaponsScriptData
    {
        public int count { get; set; }
        public int minStarLevel { get; set; }
        public int maxStarLevel { get; set; }
        public string weaponCollection { get; set; }
    }

    /// <summary>
    /// Validation steps return an error result at the first failed check, and the store service is
    /// called only after all checks pass.
    /// </summary>
    public async Task<OperationResult> WeaponsScript(ScriptFunctionParams scriptFunctionParams)
    {
        try
        {
            var data = JsonConvert.DeserializeObject<WeaponsScriptData>(scriptFunctionParams.scriptData);
            var count = data.count;
            var minStarLevel = data.minStarLevel;
            var maxStarLevel = data.maxStarLevel;
            var weaponCollection = data.weaponCollection;

            if (!gameContext.PlayerAccounts.Any(x => x.AccountId == scriptFunctionParams.accountId))
            {
                return new OperationResult
                    { IsError = true, Message = $"Account doesn't exist - {scriptFunctionParams.accountId}" };
            }

            // Limits a single run to between 1 and 100 weapons.
            if (count <= 0 || count > 100)
            {
                return new OperationResult
                {
                    IsError = true,
                    Message = "Count is outside possible boundaries of 1 and 100"
                };
            }

            if (minStarLevel > maxStarLevel)
            {
                return new OperationResult
                { IsError = true, Message = "Min star level cannot be bigger than max" };
            }

            var gameData = await gameDataService.GetWeaponDatas();
            // The collection match is an exact string comparison against CollectionID.
            var weaponsFiltered = gameData.Where(x => x.CollectionID == weaponCollection).ToList();
            if (weaponsFiltered.Count == 0)
            {
                return new OperationResult
                    { IsError = true, Message = $"Weapons not found from this colection: {weaponCollection}" };
            }

            // Rejects ranges that miss every weapon in the collection; for example, with star
            // levels 2 to 5, a request for 6 to 8 fails because the highest level, 5, is below the
            // minimum of 6.
            if (weaponsFiltered.Max(x => x.StarLevel) < minStarLevel ||
                weaponsFiltered.Min(x => x.StarLevel) > maxStarLevel)
            {
                return new OperationResult
                {
                    IsError = true,
                    Message =
                        $"Star levels are outside possible boundaries of {weaponsFiltered.Min(x => x.StarLevel)} and {weaponsFiltered.Max(x => x.StarLevel)}"
                };
            }

            // Keeps only the weapons whose star level lies inside the inclusive range; the earlier
            // check does not make sure one remains.
            weaponsFiltered = weaponsFiltered.Where(x => x.StarLevel >= minStarLevel && x.StarLevel <= maxStarLevel).ToList();

            var accountWeapon = gameContext.AccountWeapons.Where(x => x.AccountId == scriptFunctionParams.accountId)
                    .Select(x => new GameWeaponDto{ item_name = x.GameDataId}).ToList();
            var random = new Random((int)DateTime.Now.Ticks);
            var accountTransactionParams = new AccountTransactionParams(scriptFunctionParams.accountId, scriptFunctionParams.managerAccountId);
            var request = new StoreServiceDto(scriptFunctionParams.accountId, null,
                    "Weapons script", EnumTransactionType.ManualCPUserManagement, EnumPlatform.All,
                    accountTransactionParams);
            // Each draw is independent, so the same weapon can be picked more than once.
            for(int i = 0; i < count; i++)
            {
                var weapon = weaponsFiltered[random.Next(weaponsFiltered.Count)];
                // Each granted weapon is one copy at level 1 with zero wear and XP.
                request.ToReward.Weapons.Add(new GameWeaponDto
                {
                    item_name = weapon.ID, amount = 1, Level = 1, Wear = 0, XP = 0
                });
            }
            // All picked weapons go out as one request, tagged as a manual control-panel
            // transaction made by the manager account.
            var result = await storeService.ManageUserResources(request);
            return new OperationResult
            {
                IsError = result.IsError(), Message = result.GetErrorMessage()
            };
        }
        catch (Exception ex)
        {
            // Deserialization errors and failures in the database or services end here, and the
            // exception message becomes the result message.
            logger.LogError($"WeaponsScript exception: {ex}");
            return new OperationResult{ IsError = true, Message = ex.Message };
        }
    }

}
