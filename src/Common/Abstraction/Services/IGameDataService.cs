/*
 * Declares the contract for reading game data by type: prices, perks, lootboxes, weapons,
 * characters, events, localizations, missions and constants, mostly returned asynchronously as
 * lists or dictionaries. The two version properties and SetCustomGameDataVersion hold the
 * game-data and localization versions, while several event-setup lookups also accept an explicit
 * version string. Static helpers resolve a build version to its game-data version through a
 * repository query, build the per-version Redis hash key for events, and flatten an event setup
 * into a dictionary keyed by stat type, following embedded and random setup references
 * recursively.
 */
using Common.Dto.GameData;
using Common.Dto;
using static Common.Dto.GameData.Store;
using Weapon = Common.Dto.GameData.Weapon;
using static Common.Dto.GameData.Characters;
using static Common.Dto.GameData.Player;
using static Common.Dto.GameData.Lootboxes;
using static Common.Dto.GameData.Arena;
using Gadgets = Common.Dto.GameData.Gadgets;
using Mission = Common.Dto.GameData.Mission;

namespace Common.Abstraction.Services;

using WelsaLor.Data;
using Common.Data;
using Common.Dto.Event;
using Common.Repositories;
using System.Data.Common;
using static VerkoSdk.VerkoClient;

public interface IGameDataService
{
    string GameDataVersion { get; set; }
    string LocalizationVersion { get; set; }

    Task<List<T>> GetGameData<T>(string key) where T : IGameData;

    /// <summary>
    /// The localization version may be omitted, in which case null is passed.
    /// </summary>
    void SetCustomGameDataVersion(string newGameDataVersion, string newLocalizationVersion = null);

    Task<Dictionary<string, List<Prices>>> GetPrices();

    Task<Dictionary<string, Perk>> GetPerks();

    ValueTask<IEnumerable<Prices>> GetMatchingPrices(string poolId, EnumPlatform platform);

    Task<List<Career>> GetPlayerCareer();

    Task<List<Career2>> GetPlayerCareer2();

    Task<List<DailyShopDeal>> GetDailyDeals();

    Task<List<ShardsPack>> GetShardPacks();

    Task<List<Lootbox>> GetLootboxes();

    Task<List<Lootbox2>> GetLootboxes2();

    Task<List<EarnedCycle>> GetEarnedLootboxCycle();

    Task<List<GameItem>> GetGameItems();

    Task<List<GameItem.Conversion>> GetGameItemConversions();

    Task<IEnumerable<RewardPool>> GetAllItemRewards();

    Task<IEnumerable<RewardPool>> GetRewardPool(string poolId);

    Task<List<SpecialOffer>> GetSpecialOffers();

    Task<List<Weapon.Info>> GetWeaponInfos();

    Task<List<Weapon.Info>> GetWeaponInfo(string weaponType);

    Task<Weapon.Info> GetWeaponInfo(string weaponType, string statType);

    Task<List<LevelsInfo>> GetCharacterLevelInfos();

    Task<List<Infos2>> GetCharacterInfos2();

    Task<Dictionary<string, decimal>> GetConstants();

    Task<List<Announcements>> GetAnnouncements();

    Task<List<StatGameData>> GetStats();

    Task<StatGameData> GetStat(string statId);

    Task<List<EventCalendar>> GetEvents();

    Task<List<EventCalendar>> GetEvents(string eventType);

    Task<List<EventCalendar.Setup>> GetEventSetups();

    Task<List<DailyVideoEventData>> GetDailyVideoEvents();

    Task<List<DailyLoginEventData>> GetDailyLoginEvents();

    Task<List<BattlePassPool>> GetBattlePassPools();

    Task<EventCalendar> GetEventById(string eventId);

    Task<List<Localization>> GetLocalizations();

    Task<Localization> GetLocalization(string nameId);

    Task<List<Gadgets.Info>> GetGadgetInfos();

    Task<List<LevelsStat>> GetCharacterLevelStats();

    Task<List<SkillInfo>> GetCharacterSkillInfos();

    Task<List<SkillUpgrade>> GetCharacterSkillUpgrades();

    Task<List<Talent>> GetCharacterTalents();

    Task<List<TalentUpgrade>> GetCharacterTalentUpgrades();

    Task<List<Masteries>> GetCharacterMasteries();

    Task<List<Breeding>> GetCharacterBreedings();

    Task<List<Skins>> GetCharacterSkins();

    Task<List<Weapon.Levels>> GetWeaponLevels();

    Task<Weapon.Levels> GetWeaponLevel(int level);

    Task<List<Weapon.Collection>> GetWeaponCollections();

    Task<List<Weapon.Data>> GetWeaponDatas();

    Task<List<Weapon.Data>> GetWeaponDatas(string weaponType, string collectionId);

    Task<Weapon.Data> GetWeaponData(string weaponRewardId);

    Task<Weapon.Data> GetWeaponData(string weaponType, string collectionId, int starLevel);

    Task<List<ShopData>> GetShopDatas();

    Task<List<string>> GetActualShopOfferIds();

    Task<List<NFTRanks>> GetArenaNFTRanks();

    Task<List<Leaderboard>> GetArenaLeaderboard();

    Task<List<Mission.Types>> GetMissionTypes();

    Task<List<Mission.Data>> GetMissionDatas();

    string GetGameDataVersionByBuild(string buildVersion);

    Task<GameDatasResponse> GetGameDatas(params string[] keys);

    Task<GameDatasResponse> GetGameDatas(GameDataContext dbgameDataContext, params string[] keys);

    Task<Infos2> GetCharacterInfo(NFTCharacterData characterData);

    Infos2 GetCharacterInfo(List<Infos2> infos, EnumCharacterType rarity, string species);

    Task<int> GetCharacterMaxLevel(NFTCharacterData characterData);

    /// <summary>
    /// Each event-setup lookup has a twin that takes a game-data version string, and the results
    /// come wrapped in BaseResponse.
    /// </summary>
    Task<BaseResponse<List<EventCalendar.Setup>>> GetEventSetups(string eventId);

    Task<BaseResponse<RedisEventSetupValue>> GetEventSetupsData(string eventId);

    Task<BaseResponse<List<RedisEventSetupValue>>> GetEventSetupsDatas(List<string> eventIds);

    Task<BaseResponse<List<EventCalendar.Setup>>> GetEventSetups(string eventId, string gameDataVer);

    Task<BaseResponse<RedisEventSetupValue>> GetEventSetupsData(string eventId, string gameDataVer);

    Task<BaseResponse<List<RedisEventSetupValue>>> GetEventSetupsDatas(List<string> eventIds, string gameDataVer);

    Task<EventCalendar.Setup> GetEventSetup(string eventId, string statName);

    Task<EventCalendar.Setup> GetEventSetup(string eventId, string statName, string gameDataVersion);

    Task<List<GetEventSetupsData>> GetAllEventSetups();

    /// <summary>
    /// This is a static interface member, so it is called on IGameDataService without an instance.
    /// It returns only the GameDataVersion field of the CompiledVersionsQuery result for the build.
    /// </summary>
    public static string GetGameDataVersionByBuild(GameContext gameContext, string buildVersion)
    {
        return GameDataRepository.CompiledVersionsQuery(gameContext, buildVersion).GameDataVersion;
    }

    /// <summary>
    /// Appends the version to the REDIS_HASH_EVENTS_KEY prefix, so version "1.4" gives
    /// "EventsHashListNew_1.4". A null version yields the bare prefix.
    /// </summary>
    public static string GetHashKey(string version)
    {
        return $"{Constants.REDIS_HASH_EVENTS_KEY}{version}";
    }
    /// <summary>
    /// This overload takes the constants dictionary directly, in the same shape GetConstants
    /// returns.
    /// </summary>
    Task<bool> IsFeatureEnabled(Dictionary<string, decimal> constants, string featureUnlockConstantId);

    Task<bool> IsFeatureEnabled(string featureUnlockConstantId);

    ValueTask<bool> GameDataExists(string gameDataVersion);

    ValueTask<bool> LocalizationExists(string localizationVersion);

    Task CreateWorkersIfNotExists(string apiVersion, string gameDataVersion, string localizationVersion);
    /// <summary>
    /// Returns the setups for eventSetupId keyed by StatType, or an empty dictionary when no row
    /// matches. Example: setup A has rows hp=10 and embeddedSetupID=B, and B has rows hp=20 and
    /// speed=5. The result is hp=20 and speed=5, because B's entries are merged after A's hp row
    /// and overwrite it.
    /// </summary>
    public static Dictionary<string, EventCalendar.Setup> GetWorkerEventSetups(List<EventCalendar.Setup> eventSetups, string eventSetupId, Random rand)
    {
        Dictionary<string, EventCalendar.Setup> cache = new();

        // FindAll keeps the list order, and that order decides which row wins when two rows share
        // a key.
        var loadedEventSetups = eventSetups.FindAll(x => x.SetupID == eventSetupId);
        foreach (var loadedSetup in loadedEventSetups)
        {
            // An embedded row adds no entry of its own. Its StatValue names another setup, whose
            // resolved entries are merged in and overwrite any same-key entries.
            if (loadedSetup.StatType == "embeddedSetupID")
            {
                foreach (var newSetup in GetWorkerEventSetups(eventSetups, loadedSetup.StatValue, rand))
                {
                    cache[newSetup.Key] = newSetup.Value;
                }
                continue;
            }
            else if (loadedSetup.StatType == "randomSetupID")
            {
                // The pick is made from every row loaded for this setup ID, not only from the
                // randomSetupID rows. rand.Next(0, Count) yields an index from 0 to Count - 1, and
                // Count is at least 1 because the loop is iterating. The picked row's StatValue is
                // then resolved as a setup ID.
                var newSetup = loadedEventSetups[rand.Next(0, loadedEventSetups.Count)];

                foreach (var refSetup in GetWorkerEventSetups(eventSetups, newSetup.StatValue, rand))
                {
                    cache[refSetup.Key] = refSetup.Value;
                }
                // Rows after the random row are skipped, but entries added before it stay.
                break;
            }

            // A later row with the same StatType replaces an earlier one.
            cache[loadedSetup.StatType] = loadedSetup;
        }

        return cache;
    }
}
