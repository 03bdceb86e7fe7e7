/*
 * Provides typed, read-only access to versioned game data tables and to event setups cached in
 * Redis. Every table read goes through GetGameData, which asks the repository for a key at a
 * version. The key "Localization" uses LocalizationVersion and every other key uses
 * GameDataVersion, so changing either property redirects all later reads. Most typed accessors
 * load a whole table and then filter it in memory with LINQ. Event setups are read from a Redis
 * hash named by the game data version, deserialized from JSON and dropped when disabled. Worker
 * state rows are created only once data for both versions exists.
 */
using System.Linq.Expressions;
using WelsaLor.Data;
using Common;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.Event;
using Common.Dto.GameData;
using static Common.Dto.GameData.Arena;
using static Common.Dto.GameData.Characters;
using static Common.Dto.GameData.Gadgets;
using static Common.Dto.GameData.Lootboxes;
using static Common.Dto.GameData.Mission;
using static Common.Dto.GameData.Player;
using static Common.Dto.GameData.Store;
using static Common.Dto.GameData.Weapon;
using Common.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;
using VerkoSdk;

namespace WelsaLor.Services;

/// <summary>
/// Derived classes must implement SetupVersions. The base constructor calls it, and that happens
/// before the derived constructor body runs, so it can only rely on fields the base class has
/// already assigned.
/// </summary>
public abstract class GameDataService : IGameDataService
{
    protected readonly GameContext gameContext;
    protected readonly Common.Data.GameDataContext gameDataContext;
    protected readonly GameDataRepository gameDataRepo;
    protected readonly ILogger<IGameDataService> logger;
    protected readonly IConfiguration configuration;
    protected readonly EnumWorkerName workerName;
    /// <summary>
    /// The database index comes from "Redis:RedisEventSetupsInt"; GetValue&lt;int&gt; yields 0 when
    /// the key is absent, which selects Redis database 0.
    /// </summary>
    public IDatabase RedisDB { get; }

    /// <summary>
    /// Both versions are read again on every table access, so setting them takes effect on the next
    /// call; nothing here invalidates data already returned.
    /// </summary>
    public string GameDataVersion { get; set; }
    public string LocalizationVersion { get; set; }

    protected GameDataService(GameContext gameContext, Common.Data.GameDataContext gameDataContext,
        GameDataRepository gameDataRepo, IConfiguration configuration, ILogger<IGameDataService> logger,
        IConnectionMultiplexer connectionMultiplexer, EnumWorkerName workerName)
    {
        this.gameContext = gameContext;
        this.gameDataContext = gameDataContext;
        this.gameDataRepo = gameDataRepo;
        this.logger = logger;
        this.configuration = configuration;
        this.workerName = workerName;

        var redisDbInt = configuration.GetValue<int>("Redis:RedisEventSetupsInt");
        RedisDB = connectionMultiplexer.GetDatabase(redisDbInt);

        // This runs last so that the context, repository, configuration and RedisDB are already
        // set when the derived class picks its versions.
        SetupVersions();
    }

    protected abstract void SetupVersions();

    /// <summary>
    /// Passing null for the localization version changes only the game data version and leaves
    /// localization reads where they were.
    /// </summary>
    public void SetCustomGameDataVersion(string newGameDataVersion, string? newLocalizationVersion = null)
    {
        GameDataVersion = newGameDataVersion;
        if (newLocalizationVersion != null)
        {
            LocalizationVersion = newLocalizationVersion;
        }
    }

    /// <summary>
    /// Only an exact match on "Localization" selects the localization version; a key such as
    /// "Localization.Extra" would read at GameDataVersion.
    /// </summary>
    string GetGameDataTableVersion(string key)
    {
        return key == "Localization"
            ? LocalizationVersion
            : GameDataVersion;
    }

    public Task<List<T>> GetGameData<T>(string key) where T : IGameData =>
        gameDataRepo.GetGameData<T>(key, GetGameDataTableVersion(key), gameDataContext);

    /// <summary>
    /// The price pool holds several rows per pool ID, one per platform variant, so rows are grouped
    /// by ID. For example, three rows with ID "P1" become one entry "P1" holding a list of three.
    /// </summary>
    public async Task<Dictionary<string, List<Prices>>> GetPrices() =>
        (await GetGameData<Prices>("PricePool")).GroupBy(x => x.ID)
        .ToDictionary(x => x.Key, y => y.ToList());

    /// <summary>
    /// ToDictionary throws ArgumentException if two perks share an ID.
    /// </summary>
    public async Task<Dictionary<string, Perk>> GetPerks() =>
        (await GetGameData<Perk>("Perks"))
        .ToDictionary(x => x.ID);

    /// <summary>
    /// Returns null when the pool ID has no rows; otherwise returns the rows usable on the given
    /// platform. The result is a deferred Where, so the filter runs each time the caller enumerates
    /// it.
    /// </summary>
    public async ValueTask<IEnumerable<Prices>?> GetMatchingPrices(string poolId, EnumPlatform platform)
    {
        if ((await GetPrices()).TryGetValue(poolId, out var prices) == false)
        {
            return null;
        }

        // Comparison is case-insensitive because both sides are upper-cased; a row whose Platform
        // is "all" or "ALL" matches any requested platform.
        var anyPlatform = EnumPlatform.All.ToString().ToUpper();
        var sPlatform = platform.ToString().ToUpper();

        var actualPrices = prices.Where(x =>
        {
            if (string.IsNullOrEmpty(x.Platform) == false)
            {
                if (x.Platform?.ToUpper() == anyPlatform || x.Platform.ToUpper() == sPlatform)
                {
                    return true;
                }
            }
            else
            {
                // A row with a null or empty Platform applies to every platform.
                return true;
            }

            return false;
        });
        return actualPrices;
    }

    public async Task<List<Career>> GetPlayerCareer() =>
        await GetGameData<Career>("Player.Career");

    public async Task<List<Career2>> GetPlayerCareer2() =>
        await GetGameData<Career2>("Player.Career2");


    public async Task<List<DailyShopDeal>> GetDailyDeals() =>
        await GetGameData<DailyShopDeal>("Store.DailyShopDeals");

    public async Task<List<ShardsPack>> GetShardPacks() =>
        await GetGameData<ShardsPack>("Store.Shards");


    public async Task<List<Lootbox>> GetLootboxes() =>
        await GetGameData<Lootbox>("Lootboxes");

    public async Task<List<Lootbox2>> GetLootboxes2() =>
        await GetGameData<Lootbox2>("Lootboxes.Info");

    public async Task<List<EarnedCycle>> GetEarnedLootboxCycle() =>
        await GetGameData<EarnedCycle>("Lootboxes.EarnedCycle");


    public async Task<List<GameItem>> GetGameItems() =>
        await GetGameData<GameItem>("GameItems");

    public async Task<List<GameItem.Conversion>> GetGameItemConversions() =>
        await GetGameData<GameItem.Conversion>("GameItems.Conversion");

    public async Task<IEnumerable<RewardPool>> GetAllItemRewards() =>
        await GetGameData<RewardPool>("RewardPool");

    /// <summary>
    /// A reward pool ID can span several rows, so every row with that ID is returned rather than
    /// just the first.
    /// </summary>
    public async Task<IEnumerable<RewardPool>> GetRewardPool(string poolId) =>
        (await GetAllItemRewards()).Where(x => x.ID == poolId);


    public async Task<List<SpecialOffer>> GetSpecialOffers() =>
        await GetGameData<SpecialOffer>("Store.SpecialOffers");

    public async Task<List<Common.Dto.GameData.Weapon.Info>> GetWeaponInfos() =>
        await GetGameData<Common.Dto.GameData.Weapon.Info>("Weapon.Info");

    /// <summary>
    /// Returns all stat rows for the weapon type; the overload below narrows this to the single row
    /// for one stat type, or null.
    /// </summary>
    public async Task<List<Common.Dto.GameData.Weapon.Info>> GetWeaponInfo(string weaponType) =>
        (await GetGameData<Common.Dto.GameData.Weapon.Info>("Weapon.Info"))
        .Where(x => x.WeaponType == weaponType).ToList();

    public async Task<Common.Dto.GameData.Weapon.Info?> GetWeaponInfo(string weaponType, string statType) =>
        (await GetGameData<Common.Dto.GameData.Weapon.Info>("Weapon.Info"))
        .FirstOrDefault(x => x.WeaponType == weaponType && x.StatType == statType);


    public async Task<List<LevelsInfo>> GetCharacterLevelInfos() =>
        await GetGameData<LevelsInfo>("Character.Levels.Info");

    public async Task<List<Infos2>> GetCharacterInfos2() =>
        await GetGameData<Infos2>("Character.Info2");

    /// <summary>
    /// Constant values are decimals keyed by name; a duplicate key makes ToDictionary throw.
    /// IsFeatureEnabled reads event IDs from this map.
    /// </summary>
    public async Task<Dictionary<string, decimal>> GetConstants() =>
        (await GetGameData<ConstantsDto>("Constants"))
        .ToDictionary(x => x.Key, y => y.Value);

    public async Task<List<Announcements>> GetAnnouncements() =>
        await GetGameData<Announcements>("Announcements");

    public async Task<List<StatGameData>> GetStats() =>
        await GetGameData<StatGameData>("Stats");

    public async Task<StatGameData?> GetStat(string statId) =>
        (await GetGameData<StatGameData>("Stats"))
        .FirstOrDefault(x => x.StatID == statId);


    public async Task<List<EventCalendar>> GetEvents() =>
        await GetGameData<EventCalendar>("EventCalendar");

    public async Task<List<EventCalendar>> GetEvents(string eventType) =>
        (await GetEvents()).Where(x => x.EventType == eventType).ToList();

    public async Task<List<EventCalendar.Setup>> GetEventSetups() =>
        await GetGameData<EventCalendar.Setup>("EventCalendar.Setup2");

    public async Task<List<DailyVideoEventData>> GetDailyVideoEvents() =>
        await GetGameData<DailyVideoEventData>("Event.DailyVideo");

    public async Task<List<DailyLoginEventData>> GetDailyLoginEvents() =>
        await GetGameData<DailyLoginEventData>("Event.DailyLogin");

    public async Task<List<BattlePassPool>> GetBattlePassPools() =>
        await GetGameData<BattlePassPool>("BattlePassPool");

    /// <summary>
    /// The build version is resolved through the repository's compiled query on gameContext, and
    /// only its game data version is returned.
    /// </summary>
    public string GetGameDataVersionByBuild(string buildVersion)
    {
        var result = GameDataRepository.CompiledVersionsQuery(gameContext, buildVersion);
        return result.GameDataVersion;
    }

    /// <summary>
    /// Makes sure each name in PROJECTS_WORKER_NAMES has a WorkerState row for the API version.
    /// Missing rows are added with NoMonitor severity, a zero-tick UTC timestamp, zero counters and
    /// the given data versions.
    /// </summary>
    public async Task CreateWorkersIfNotExists(string apiVersion, string gameDataVersion, string localizationVersion)
    {
        var existingWorkers =
            await gameContext.WorkerStates.Where(x =>
                    EconomyConstants.PROJECTS_WORKER_NAMES.Contains(x.WorkerName) &&
                    x.ApiVersion == apiVersion)
                .ToListAsync();

        // The existence checks only run when the row count differs from the name count; because of
        // &&, they are skipped entirely when all workers are present. No rows are added unless
        // both the game data version and the localization version already exist.
        if (EconomyConstants.PROJECTS_WORKER_NAMES.Count != existingWorkers.Count &&
            ( await GameDataExists(gameDataVersion) && await LocalizationExists(localizationVersion) ))
        {
            // Only names without a row are added, so existing rows keep their versions and state.
            foreach (var x in EconomyConstants.PROJECTS_WORKER_NAMES.Where(x =>
                         existingWorkers.Any(y => y.WorkerName == x) == false))
            {
                gameContext.WorkerStates.Add(new WorkerState(x, EnumWorkerSeverity.NoMonitor,
                    new DateTime(0, DateTimeKind.Utc), 0,
                    0, gameDataVersion, localizationVersion) { ApiVersion = apiVersion });
            }

            // This is a synchronous save inside an async method; all added rows are written in one
            // call.
            gameContext.SaveChanges();
        }
    }

    /// <summary>
    /// Any non-localization row at that version counts as game data being present; localization is
    /// checked separately below.
    /// </summary>
    public async ValueTask<bool> GameDataExists(string gameDataVersion) => await gameDataContext.GameDatas
        .Where(x => x.Key != "Localization" && x.Version == gameDataVersion)
        .AnyAsync();

    public async ValueTask<bool> LocalizationExists(string localizationVersion) => await gameDataContext.GameDatas
        .Where(x => x.Key == "Localization" && x.Version == localizationVersion)
        .AnyAsync();

    /// <summary>
    /// These four overloads fill in the current GameDataVersion as the Redis hash version.
    /// </summary>
    public async Task<EventCalendar.Setup?> GetEventSetup(string eventId, string statType) =>
        await GetEventSetup(eventId, statType, GameDataVersion);

    public async Task<BaseResponse<List<EventCalendar.Setup>>> GetEventSetups(string eventId) =>
        await GetEventSetups(eventId, GameDataVersion);
    
    public async Task<BaseResponse<RedisEventSetupValue>> GetEventSetupsData(string eventId) =>
        await GetEventSetupsData(eventId, GameDataVersion);
    
    public async Task<BaseResponse<List<RedisEventSetupValue>>> GetEventSetupsDatas(List<string> eventIds) =>
        await GetEventSetupsDatas(eventIds, GameDataVersion);

    public async Task<EventCalendar.Setup?> GetEventSetup(string eventId, string statType, string gameDataVer)
    {
        var result = await GetEventSetups(eventId, gameDataVer);
        // Errors such as a missing or disabled event and an empty setup list all collapse to null,
        // so callers cannot tell them apart.
        if (result.IsError() || result.Data.Count == 0)
        {
            return null;
        }

        // If several setups share the stat type, the first one in stored order is returned.
        return result.Data.FirstOrDefault(x => x.StatType == statType);
    }

    /// <summary>
    /// Copies the error code and message parameters through and exposes only the setup list; Data
    /// is null when the Redis value carried no list.
    /// </summary>
    public async Task<BaseResponse<List<EventCalendar.Setup>>> GetEventSetups(string eventId, string gameDataVer)
    {
        var res = await GetEventSetupsData(eventId, gameDataVer);
        
        return new BaseResponse<List<EventCalendar.Setup>>()
        {
            ErrorCode = res.ErrorCode,
            MessageParameters = res.MessageParameters,
            Data = res.Data?.EventSetups
        };
    }
    
    public async Task<BaseResponse<RedisEventSetupValue>> GetEventSetupsData(string eventId, string gameDataVer)
    {
        // The hash key is derived from the version and the field is the event ID, so the same
        // event can hold different setups under different data versions.
        var value = await RedisDB.HashGetAsync(IGameDataService.GetHashKey(gameDataVer), eventId);
        if (value == RedisValue.Null)
        {
            // On error, Data is a new empty value rather than null, so callers can read Data
            // without a null check.
            return new BaseResponse<RedisEventSetupValue>()
            {
                ErrorCode = "SR_EventNotFound",
                Data = new RedisEventSetupValue()
            };
        }

        var el = JsonConvert.DeserializeObject<RedisEventSetupValue>((string)value);
        // Stored setups that exist but are switched off are reported as "SR_EventNotRunning", not
        // as missing.
        if (el.IsEnabled == false)
        {
            return new BaseResponse<RedisEventSetupValue>()
            {
                ErrorCode = "SR_EventNotRunning",
                Data = new RedisEventSetupValue()
            };
        }

        return new BaseResponse<RedisEventSetupValue>()
        {
            Data = el
        };
    }
    
    /// <summary>
    /// Fetches all requested fields in a single hash read. Unlike the single-event version, missing
    /// and disabled entries are skipped silently and no error code is ever set. The remaining
    /// results keep the order of eventIds.
    /// </summary>
    public async Task<BaseResponse<List<RedisEventSetupValue>>> GetEventSetupsDatas(List<string> eventIds, string gameDataVer)
    {
        var values =
            await RedisDB.HashGetAsync(IGameDataService.GetHashKey(gameDataVer), eventIds.Select(x => (RedisValue)x).ToArray());

        var list = new List<RedisEventSetupValue>();
        foreach (var value in values)
        {
            if (value == RedisValue.Null) continue;
            var el = JsonConvert.DeserializeObject<RedisEventSetupValue>((string)value);
            if (el.IsEnabled == false) continue;
            list.Add(el);
        }

        return new BaseResponse<List<RedisEventSetupValue>>()
        {
            Data = list
        };
    }
    
    /// <summary>
    /// Only events that are enabled and running or coming soon at the current UTC time are looked
    /// up, so setups for other events are never returned even if they exist in Redis.
    /// </summary>
    public async Task<List<GetEventSetupsData>> GetAllEventSetups()
    {
        var eventsFromDb = await GetEvents();
        var eventIds = eventsFromDb.Where(x => x.IsEnabled && x.IsRunningOrComingSoon(DateTime.UtcNow)).Select(x => x.EventID)
            .ToList();

        var eventSetups = await GetEventSetupsDatas(eventIds);

        return eventSetups.Data.Select(x => new GetEventSetupsData()
        {
            EventId = x.EventID,
            EventSetups = x.EventSetups,
            LastUpdated = x.LastUpdated
        }).ToList();
    }
    
    /// <summary>
    /// Disabled events are treated as absent; IsFeatureEnabled depends on this to return false for
    /// them.
    /// </summary>
    public async Task<EventCalendar?> GetEventById(string eventID) => (await GetEvents())
        .FirstOrDefault(x => x.EventID == eventID && x.IsEnabled);

    public async Task<List<Localization>> GetLocalizations() =>
        await GetGameData<Localization>("Localization");

    public async Task<Localization?> GetLocalization(string nameId) =>
        (await GetGameData<Localization>("Localization"))
        .FirstOrDefault(x => x.ID == nameId);


    public async Task<List<Common.Dto.GameData.Gadgets.Info>> GetGadgetInfos() =>
        await GetGameData<Common.Dto.GameData.Gadgets.Info>("Gadgets.Info");


    public async Task<List<LevelsStat>> GetCharacterLevelStats() =>
        await GetGameData<LevelsStat>("Character.Levels.Stats");

    public async Task<List<SkillInfo>> GetCharacterSkillInfos() =>
        await GetGameData<SkillInfo>("Character.Skills.Info");

    public async Task<List<SkillUpgrade>> GetCharacterSkillUpgrades() =>
        await GetGameData<SkillUpgrade>("Character.Skills.Levels");

    public async Task<List<Talent>> GetCharacterTalents() =>
        await GetGameData<Talent>("Character.Talents.Info");

    public async Task<List<TalentUpgrade>> GetCharacterTalentUpgrades() =>
        await GetGameData<TalentUpgrade>("Character.Talents.Cost");

    public async Task<List<Masteries>> GetCharacterMasteries() =>
        await GetGameData<Masteries>("Character.Masteries");

    public async Task<List<Breeding>> GetCharacterBreedings() =>
        await GetGameData<Breeding>("Character.Breeding");

    public async Task<List<Skins>> GetCharacterSkins() =>
        await GetGameData<Skins>("Character.Skins");


    public async Task<List<Levels>> GetWeaponLevels() =>
        await GetGameData<Levels>("Weapon.Levels");

    public async Task<Levels?> GetWeaponLevel(int level) =>
        (await GetGameData<Levels>("Weapon.Levels"))
        .FirstOrDefault(x => x.Level == level);

    public async Task<List<Collection>> GetWeaponCollections() =>
        await GetGameData<Collection>("Weapon.Collections");

    public async Task<List<Common.Dto.GameData.Weapon.Data>> GetWeaponDatas() =>
        await GetGameData<Common.Dto.GameData.Weapon.Data>("Weapon.Data");

    public async Task<List<Common.Dto.GameData.Weapon.Data>> GetWeaponDatas(string weaponType, string collectionId) =>
        (await GetGameData<Common.Dto.GameData.Weapon.Data>("Weapon.Data"))
        .Where(x => x.WeaponType == weaponType && x.CollectionID == collectionId)
        .ToList();

    public async Task<Common.Dto.GameData.Weapon.Data?> GetWeaponData(string weaponRewardId) =>
        (await GetGameData<Common.Dto.GameData.Weapon.Data>("Weapon.Data"))
        .FirstOrDefault(x => x.ID == weaponRewardId);

    public async Task<Common.Dto.GameData.Weapon.Data?> GetWeaponData(string weaponType, string collectionId, int starLevel) =>
        (await GetGameData<Common.Dto.GameData.Weapon.Data>("Weapon.Data"))
        .FirstOrDefault(x => x.WeaponType == weaponType && x.CollectionID == collectionId &&
                             x.StarLevel == starLevel);

    public async Task<List<ShopData>> GetShopDatas() =>
        await GetGameData<ShopData>("Shop");

    public async Task<List<string>> GetActualShopOfferIds() =>
        (await GetShopDatas()).Where(x => x.IsRunning(DateTime.UtcNow) && x.IsEnabled).Select(x => x.StoreItemID)
        .ToList();


    public async Task<List<NFTRanks>> GetArenaNFTRanks() =>
        await GetGameData<NFTRanks>("Arena.NFTRanks");

    public async Task<List<Leaderboard>> GetArenaLeaderboard() =>
        await GetGameData<Leaderboard>("Arena.Leaderboard");


    public async Task<List<Types>> GetMissionTypes() =>
        await GetGameData<Types>("Mission.Types");

    public async Task<List<Common.Dto.GameData.Mission.Data>> GetMissionDatas() =>
        await GetGameData<Common.Dto.GameData.Mission.Data>("Mission.List");

    public async Task<GameDatasResponse> GetGameDatas(params string[] keys)
    {
        return await GetGameDatas(gameDataContext, keys);
    }
    
    /// <summary>
    /// With no keys, every key stored for GameDataVersion in the given context is loaded. The loop
    /// stops at the first repository error and returns only that error code, discarding tables read
    /// so far. Tables whose data is null are skipped.
    /// </summary>
    public async Task<GameDatasResponse> GetGameDatas(Common.Data.GameDataContext dbgameDataContext, params string[] keys)
    {
        if (keys.Length == 0)
        {
            // The key list is taken at GameDataVersion, while each table below is read at its own
            // version, so "Localization" still uses LocalizationVersion.
            keys = await gameDataRepo.GetGameDataKeys(GameDataVersion, dbgameDataContext);
        }

        var csvTables = new List<GameDatasResponse.TableClass>();
        foreach (var key in keys)
        {
            var res = await gameDataRepo.GetGameDataJson(key, GetGameDataTableVersion(key), dbgameDataContext);

            if (res.IsError())
            {
                return new GameDatasResponse()
                {
                    ErrorCode = res.ErrorCode
                };
            }

            if (res.Data != null)
            {
                csvTables.Add(res.Data);
            }
        }

        return new GameDatasResponse() { Tables = csvTables };
    }

    /// <summary>
    /// Character info is matched on rarity and species taken from the NFT data; the returned value
    /// is null when no row matches.
    /// </summary>
    public async Task<Infos2> GetCharacterInfo(VerkoClient.NFTCharacterData characterData)
    {
        var infos = await GetCharacterInfos2();
        return GetCharacterInfo(infos, characterData.GetEnumCharacterType(), characterData.GetSpecies());
    }

    public async Task<int> GetCharacterMaxLevel(VerkoClient.NFTCharacterData characterData)
    {
        var info = await GetCharacterInfo(characterData);

        // The maximum level is the highest Level among stat rows for the matched info ID; Max
        // throws InvalidOperationException if no rows match.
        return (await GetCharacterLevelStats()).Where(x => x.ID == info.ID).Max(x => x.Level);
    }

    public Infos2 GetCharacterInfo(List<Infos2> infos, VerkoClient.EnumCharacterType rarity, string species) =>
        infos.Where(x => x.Rarity == rarity && x.Species == species)
            .FirstOrDefault();

    /// <summary>
    /// The constant's value is an event ID. It is cast to int and turned into a string, so 1205
    /// becomes "1205" and 12.7 becomes "12". The feature counts as enabled only if that event
    /// exists, is enabled and is running at the current UTC time. A missing constant is logged and
    /// reported as disabled.
    /// </summary>
    public async Task<bool> IsFeatureEnabled(Dictionary<string, decimal> constants, string featureUnlockConstantId)
    {
        if (constants.TryGetValue(featureUnlockConstantId, out var eventID) == false)
        {
            logger.LogError($"IsFeatureEnabled failure - {featureUnlockConstantId} doesn't exist in constants");
            return false;
        }

        var eventData = await GetEventById(((int)eventID).ToString());
        return eventData != null && eventData.IsEnabled && eventData.IsRunning(DateTime.UtcNow);
    }

    /// <summary>
    /// Loads the constants table on every call; the overload that takes a dictionary lets a caller
    /// checking several features load it once.
    /// </summary>
    public async Task<bool> IsFeatureEnabled(string featureUnlockConstantId)
    {
        var constants = await GetConstants();
        return await IsFeatureEnabled(constants, featureUnlockConstantId);
    }
}
