/*
 * Shared identifiers for the game economy: item ids, category names, configuration and event keys,
 * mission keys and a few numeric values, plus read-only lists and dictionaries built from them.
 * The class has no methods and no changeable state. Each list and dictionary is created once,
 * before the class is first used, and cannot be changed through its read-only wrapper. The three
 * mission mappings link the item and shop groups near the top to the mission keys near the bottom,
 * turning an item id or shop category into the mission key for it. Most members are const, so
 * their values are copied into each calling assembly at build time, and changing one means
 * rebuilding every project that uses it.
 */
using System.Collections.ObjectModel;

namespace Common;

/// <summary>
/// Being static, the class cannot be instantiated; every member is reached through the type name,
/// as in EconomyConstants.GAME_ITEM_CROWN.
/// </summary>
public static class EconomyConstants
{
    /// <summary>
    /// Shares its base name with TUTORIAL_BOT_MATCHES_DEFAULT further down, which holds the decimal
    /// 2. The key text is lowercase with underscores, and the default string comparison treats
    /// "Tutorial_bot_matches" as a different key.
    /// </summary>
    public const string TUTORIAL_BOT_MATCHES = "tutorial_bot_matches";
    /// <summary>
    /// The six stat values are distinct powers of two (512, 256, 128, 4, 2 and 1), stored as
    /// decimal strings. As strings they match only by exact text, so "4" and "04" differ. Any
    /// numeric test needs a parse first: int.Parse(FFA_GAMEMODE_STAT_VALUE) &amp; 6 gives 4, and
    /// int.Parse(TDM_GAMEMODE_STAT_VALUE) &amp; 5 gives 0.
    /// </summary>
    public const string TUTORIALMATCH_DM_GAMEMODE_STAT_VALUE = "512";
    public const string PRACTICE_GAMEMODE_STAT_VALUE = "256";
    public const string RUMBLE_GAMEMODE_STAT_VALUE = "128";
    public const string FFA_GAMEMODE_STAT_VALUE = "4";
    public const string TDM_GAMEMODE_STAT_VALUE = "2";
    public const string FIRST_TUTORIAL_GAMEMODE_STAT_VALUE = "1";
    /// <summary>
    /// These are plain int values, not lookup keys, unlike the event_gamemode_maxRealPlayers and
    /// event_gamemode_teamsCount strings further down, whose names they echo.
    /// </summary>
    public const int DEFAULT_MAX_REAL_PLAYERS = 6;
    public const int DEFAULT_TEAMS_COUNT = 2;
    /// <summary>
    /// Holds exactly two entries, "1" and "256", in that order, taken from
    /// FIRST_TUTORIAL_GAMEMODE_STAT_VALUE and PRACTICE_GAMEMODE_STAT_VALUE.
    /// TUTORIALMATCH_DM_GAMEMODE_STAT_VALUE ("512") is not among them, so Contains("512") on this
    /// list returns false.
    /// </summary>
    public static readonly ReadOnlyCollection<string> TUTORIAL_GAMEMODE_STAT_VALUES = new ReadOnlyCollection<string>(
        new List<string> { FIRST_TUTORIAL_GAMEMODE_STAT_VALUE, PRACTICE_GAMEMODE_STAT_VALUE });
    /// <summary>
    /// Each entry is built with ToString on an enum member, which gives the member's identifier
    /// text. Renaming a member of EnumWorkerName therefore changes the string stored here with no
    /// edit to this file. There are five names, in the order listed.
    /// </summary>
    public static readonly ReadOnlyCollection<string> PROJECTS_WORKER_NAMES = new ReadOnlyCollection<string>(
        new List<string> 
        {
            EnumWorkerName.CantinaApi.ToString(), 
            EnumWorkerName.DynamicDataApi.ToString(), 
            EnumWorkerName.ControlPanelApi.ToString(),
            EnumWorkerName.Matchmaking.ToString(),
            EnumWorkerName.SessionInfoScanner.ToString()
        });

    /// <summary>
    /// Declared as ulong, not string. Comparing it with TUTORIALMATCH_DM_GAMEMODE_STAT_VALUE, which
    /// also reads 512, needs a conversion on one side, because the string "512" and the number 512
    /// are never equal as objects.
    /// </summary>
    public const ulong LootboxTutorialId = 512;
    /// <summary>
    /// Lowercase, unlike the capitalized item ids below, so an exact comparison with "Default"
    /// fails.
    /// </summary>
    public const string DEFAULT_SKIN_ID = "default";

    /// <summary>
    /// The three tier names are capitalized words, matched exactly by the default string
    /// comparison.
    /// </summary>
    public const string BATTLEPASS_TIER_FREE = "Free";
    public const string BATTLEPASS_TIER_PAID = "Paid";
    public const string BATTLEPASS_TIER_PREMIUM = "Premium";
    /// <summary>
    /// The four flags are distinct single bits (1, 2, 4, 8), so any mix fits in one int through
    /// bitwise OR and can be tested with AND without overlap. For example, OLD_1 | V2_1 is 5; 5
    /// &amp; V2_2 is 0, so V2_2 is not set; 5 &amp; OLD_1 is 1, so OLD_1 is set.
    /// </summary>
    public const int BATTLEPASS_PREMIUM_FLAG_OLD_1 = 1;
    public const int BATTLEPASS_PREMIUM_FLAG_OLD_2 = 2;
    public const int BATTLEPASS_PREMIUM_FLAG_V2_1 = 4;
    public const int BATTLEPASS_PREMIUM_FLAG_V2_2 = 8;

    /// <summary>
    /// The stored text differs from the identifiers: PERK_XP holds "Overachiever" and
    /// PERK_CROWNS_SHARDS holds "Hodler". When tracing stored data, search for the text, not the
    /// constant name.
    /// </summary>
    public const string PERK_XP = "Overachiever";
    public const string PERK_CROWNS_SHARDS = "Hodler";

    #region DefaultMapRegionID
    /// <summary>
    /// Its value "CrownDollar" is distinct from GAME_ITEM_CROWN ("Crown"), so the two never match
    /// in a string comparison even though both contain "Crown".
    /// </summary>
    public const string CRYPTO_CURRENCY = "CrownDollar";
    #endregion

    #region ItemIDs
    /// <summary>
    /// Several of these item ids are keys of the mission mapping dictionaries further down.
    /// Changing a value here changes the key those dictionaries expect as well, because the
    /// dictionaries read the same constants.
    /// </summary>
    public const string GAME_ITEM_CROWN = "Crown";
    public const string GAME_ITEM_SHARDS = "Shards";
    public const string GAME_ITEM_CREDIT = "Credit";
    public const string GAME_ITEM_BATTLEPASS_TOKEN = "BattlePassToken";
    public const string GAME_ITEM_BATTLEPASS_DOUBLER = "BattlePassTokenDoubler";
    public const string GAME_ITEM_BATTLEPASS_INFINITE_ENERGY = "BattlePassTokenEnergyInfinite";
    public const string GAME_ITEM_CANTINA_KEY = "CantinaKey";
    public const string GAME_ITEM_CANTINA_BOX = "CantinaBox";
    public const string GAME_ITEM_PREMIUM_KEY = "PremiumKey";
    public const string GAME_ITEM_WEAPON_XP = "WeaponXP";
    public const string GAME_ITEM_EARNED_CANTINABOX_FRAGMENTS = "EarnedCantinaBoxFragments";
    public const string GAME_ITEM_CAREER_POINTS = "CareerPoints";
    public const string GAME_ITEM_WeaponBoxKey = "WeaponBoxKey";
    public const string GAME_ITEM_WeaponBoxEpicKey = "WeaponBoxEpicKey";
    public const string GAME_ITEM_WeaponBoxNFTArsenalXKey = "WeaponBoxNFTArsenalXKey";
    /// <summary>
    /// Each race token id is "RaceToken_" followed by "Universal" or by one of the
    /// CHARACTER_RACE_IDS entries. For example, "RaceToken_" + "Croco" equals
    /// GAME_ITEM_RaceToken_Croco.
    /// </summary>
    public const string GAME_ITEM_RaceToken_Universal = "RaceToken_Universal";
    public const string GAME_ITEM_RaceToken_Tiger = "RaceToken_Tiger";
    public const string GAME_ITEM_RaceToken_Bear = "RaceToken_Bear";
    public const string GAME_ITEM_RaceToken_Cat = "RaceToken_Cat";
    public const string GAME_ITEM_RaceToken_Croco = "RaceToken_Croco";
    public const string GAME_ITEM_RaceToken_Rabbit = "RaceToken_Rabbit";
    public const string GAME_ITEM_RaceToken_Ape = "RaceToken_Ape";

    #region CosmeticItemIDs

    /// <summary>
    /// The cosmetic ids repeat their identifier suffix as text, so GAME_ITEM_DeathFX01 holds
    /// "DeathFX01".
    /// </summary>
    public const string GAME_ITEM_DeathFX01 = "DeathFX01";
    public const string GAME_ITEM_SpawnFX01 = "SpawnFX01";
    public const string GAME_ITEM_PlayerProfile_NameColor_Golden = "PlayerProfile_NameColor_Golden";
    public const string GAME_ITEM_PlayerProfile_NameColor_Default = "PlayerProfile_NameColor_Default";
    public const string GAME_ITEM_PlayerProfile_Frame_Default = "PlayerProfile_Frame_Default";
    public const string GAME_ITEM_PlayerProfile_Avatar_Default = "PlayerProfile_Avatar_Default";

    /// <summary>
    /// Holds five cosmetic ids, all taken from the constants just above.
    /// PlayerProfile_NameColor_Golden is the only cosmetic constant above that is not in this list,
    /// so Contains(GAME_ITEM_PlayerProfile_NameColor_Golden) returns false.
    /// </summary>
    public static readonly ReadOnlyCollection<string> DEFAULT_ITEMS = new ReadOnlyCollection<string>(
        new List<string>
        {
            GAME_ITEM_DeathFX01,
            GAME_ITEM_SpawnFX01,
            GAME_ITEM_PlayerProfile_NameColor_Default,
            GAME_ITEM_PlayerProfile_Frame_Default,
            GAME_ITEM_PlayerProfile_Avatar_Default
        }
    );

    #endregion
    #endregion

    #region RaceTokens
    /// <summary>
    /// Holds the same text as GAME_ITEM_RaceToken_Universal, so either constant matches the same
    /// stored id. RACETOKEN_REWARD has no GAME_ITEM twin in this class.
    /// </summary>
    public const string RACETOKEN_UNIVERSAL = "RaceToken_Universal";
    public const string RACETOKEN_REWARD = "RaceToken_Reward";
    #endregion

    #region Item
    /// <summary>
    /// Category names are plural or compound words distinct from the item ids they group.
    /// RACETOKEN_CATEGORY holds "RaceTokens", not "RaceToken_Universal", so an item id never
    /// matches a category name.
    /// </summary>
    public const string RACETOKEN_CATEGORY = "RaceTokens";
    public const string CATEGORY_CURRENCY = "Currencies";
    public const string CATEGORY_WEAPONS = "Weapons";
    public const string CATEGORY_EMOTES = "Emotes";
    public const string CATEGORY_SPAWNFX = "SpawnFXs";
    public const string CATEGORY_DEATHFX = "DeathFXs";
    public const string CATEGORY_PLAYERPROFILE_AVATAR = "PlayerProfileAvatar";
    public const string CATEGORY_PLAYERPROFILE_FRAME = "PlayerProfileFrame";
    public const string CATEGORY_PLAYERPROFILE_NAMECOLOR = "PlayerProfileNameColor";
    public const string CATEGORY_SPRAYS = "Sprays";
    public const string CATEGORY_CHARACTERS = "Characters";
    public const string CATEGORY_VIDEO = "Video";
    public const string CATEGORY_BATTLEPASSEVENT = "BattlePassEvent";
    #endregion

    /// <summary>
    /// Holds "CareerXP", which is distinct from GAME_ITEM_CAREER_POINTS ("CareerPoints").
    /// EARNITEM_MISSION_MAPPING has an entry for "CareerPoints" but none for "CareerXP".
    /// </summary>
    public const string Career_XP_Item = "CareerXP";

    #region Shop
    /// <summary>
    /// Shop categories are lowercase snake case, unlike the item ids. All five appear as keys of
    /// PURCHASECATEGORY_MISSION_MAPPING, so "Offer" with a capital letter finds no entry there.
    /// </summary>
    public const string SHOP_CATEGORY_CANTINA_BOX = "cantina_box";
    public const string SHOP_CATEGORY_CHARACTER_TOKEN = "character_token";
    public const string SHOP_CATEGORY_TOPUP_SHARDS = "topup_shards";
    public const string SHOP_CATEGORY_TOPUP_CREDIT = "topup_credit";
    public const string SHOP_CATEGORY_OFFER = "offer";
    #endregion

    /// <summary>
    /// The placement id is a capitalized word, matched by exact text.
    /// </summary>
    public const string AD_PLACEMENT_LOOTBOX_SPEEDUP = "LootBoxSpeedUp";

    /// <summary>
    /// A full readable sentence rather than a key. Any code that matches on it compares against
    /// this exact wording, so rewording the text changes what those comparisons find.
    /// </summary>
    public const string TRANSACTION_TEMP_SUSPENDED_MESSAGE = "Transaction suspended because of reward distribution lock";
    /// <summary>
    /// The key text "UnblockTime" does not repeat the identifier, so searches for stored data must
    /// use the text.
    /// </summary>
    public const string UNLOCK_BLOCKCHAIN_OPERATION_KEY = "UnblockTime";

    /// <summary>
    /// Seven distinct ints, 1 through 7, with no zero. A default int of 0 therefore equals none of
    /// them.
    /// </summary>
    public const int GAMEPLAY_MOST_DAMAGE = 1;
    public const int GAMEPLAY_MOST_ASSIST = 2;
    public const int GAMEPLAY_MOST_KILLSTREAK = 3;
    public const int GAMEPLAY_MOST_HEAL = 4;
    public const int GAMEPLAY_MOST_ENERGYREGENERATE = 5;
    public const int GAMEPLAY_MOST_ALIVETIME = 6;
    public const int GAMEPLAY_MOST_WALKDISTANCE = 7;

    #region Skill JSON Data Keys
    /// <summary>
    /// The six keys differ only by the digit 1 to 6. The mission_ingame_kill_with_ultimate_* values
    /// further down end with these same strings: "ingame_kill_with_ultimate_" + CHARACTER_SKILL_3
    /// equals mission_ingame_kill_with_ultimate_FreeCharacter3_Skill.
    /// </summary>
    public const string CHARACTER_SKILL_1 = "FreeCharacter1_Skill";
    public const string CHARACTER_SKILL_2 = "FreeCharacter2_Skill";
    public const string CHARACTER_SKILL_3 = "FreeCharacter3_Skill";
    public const string CHARACTER_SKILL_4 = "FreeCharacter4_Skill";
    public const string CHARACTER_SKILL_5 = "FreeCharacter5_Skill";
    public const string CHARACTER_SKILL_6 = "FreeCharacter6_Skill";
    #endregion

    /// <summary>
    /// Each value here is the identifier's own text, keeping the mixed-case "eventID" segment,
    /// which the default comparison treats as different from "eventid".
    /// </summary>
    public const string featureunlock_eventID_breeding = "featureunlock_eventID_breeding";
    public const string featureunlock_eventID_playerprofile = "featureunlock_eventID_playerprofile";
    public const string featureunlock_eventID_weaponlevelcap = "featureunlock_eventID_weaponlevelcap";
    public const string featureunlock_eventID_characterskins = "featureunlock_eventID_characterskins";
    public const string featureunlock_eventID_characterrecruitment = "featureunlock_eventID_characterrecruitment";
    public const string featureunlock_eventID_vipsubscription = "featureunlock_eventID_vipsubscription";
    public const string featureunlock_eventID_creatorcode = "featureunlock_eventID_creatorcode";

    /// <summary>
    /// As with the keys above, the value repeats the identifier exactly.
    /// </summary>
    public const string event_breeding_unlock_for_race = "event_breeding_unlock_for_race";

    #region Economy Keys
    /// <summary>
    /// A plain int holding 5, not a lookup key, unlike every other member of this region.
    /// </summary>
    public const int MIN_ENERGY_TO_BORROW = 5;
    public const string energy_burn_per_session = "energy_burn_per_session";
    public const string nft_borrower_shards_share_percentage = "nft_borrower_shards_share_percentage";
    public const string nft_borrower_crown_share_percentage = "nft_borrower_crown_share_percentage";
    public const string nft_borrower_cantinakey_share_percentage = "nft_borrower_cantinakey_share_percentage";
    public const string nft_borrower_premiumkey_share_percentage = "nft_borrower_premiumkey_share_percentage";
    /// <summary>
    /// The Obsolete attribute carries no message; references still build but are flagged with a
    /// warning.
    /// </summary>
    [Obsolete]
    public const string energy_regeneration_time_minutes = "energy_regeneration_time_minutes";
    /// <summary>
    /// Exchange-rate keys, each spelled the same as its identifier, in lowercase.
    /// </summary>
    public const string dollar_crown_exchange_rate = "dollar_crown_exchange_rate";
    public const string crown_shards_exchange_rate = "crown_shards_exchange_rate";
    public const string credit_shards_exchange_rate = "credit_shards_exchange_rate";
    /// <summary>
    /// These event_gamemode keys mix casing inside the text ("minRealPlayers", "isTeamMode"), and
    /// that casing must match exactly wherever the key is read.
    /// </summary>
    public const string event_gamemode_playercount = "event_gamemode_playercount";
    public const string event_gamemode_minRealPlayers = "event_gamemode_minRealPlayers";
    public const string event_gamemode_maxRealPlayers = "event_gamemode_maxRealPlayers";
    public const string event_gamemode_isTeamMode = "event_gamemode_isTeamMode";
    public const string event_gamemode_teamsCount = "event_gamemode_teamsCount";
    public const string event_gamemode_useMmrFiltering = "event_gamemode_useMmrFiltering";
    public const string event_gamemode_usePowerThresholdFiltering = "event_gamemode_usePowerThresholdFiltering";

    /// <summary>
    /// The character XP reward keys share the prefix "ingame_reward_char_xp_" and differ only in
    /// the camel-case suffix after it.
    /// </summary>
    public const string ingame_reward_char_xp_matchTime = "ingame_reward_char_xp_matchTime";
    public const string ingame_reward_char_xp_maxMatchTime = "ingame_reward_char_xp_maxMatchTime";
    public const string ingame_reward_char_xp_kill = "ingame_reward_char_xp_kill";
    public const string ingame_reward_char_xp_doubleKill = "ingame_reward_char_xp_doubleKill";
    public const string ingame_reward_char_xp_tripleKill = "ingame_reward_char_xp_tripleKill";
    public const string ingame_reward_char_xp_quadraKill = "ingame_reward_char_xp_quadraKill";
    public const string ingame_reward_char_xp_monsterKill = "ingame_reward_char_xp_monsterKill";
    public const string ingame_reward_char_xp_assist = "ingame_reward_char_xp_assist";
    public const string ingame_reward_char_xp_firstBlood = "ingame_reward_char_xp_firstBlood";
    public const string ingame_reward_char_xp_killstreak = "ingame_reward_char_xp_killstreak";

    /// <summary>
    /// Free-for-all placements 1 through 4 only. A key built for placement 5 with this prefix has
    /// no constant here.
    /// </summary>
    public const string ingame_reward_char_xp_ffa_placement1 = "ingame_reward_char_xp_ffa_placement1";
    public const string ingame_reward_char_xp_ffa_placement2 = "ingame_reward_char_xp_ffa_placement2";
    public const string ingame_reward_char_xp_ffa_placement3 = "ingame_reward_char_xp_ffa_placement3";
    public const string ingame_reward_char_xp_ffa_placement4 = "ingame_reward_char_xp_ffa_placement4";

    /// <summary>
    /// The shards placement keys follow the same numbering pattern as the XP keys above, with
    /// "shards" in place of "char_xp".
    /// </summary>
    public const string ingame_reward_shards_ffa_placement1 = "ingame_reward_shards_ffa_placement1";
    public const string ingame_reward_shards_ffa_placement2 = "ingame_reward_shards_ffa_placement2";
    public const string ingame_reward_shards_ffa_placement3 = "ingame_reward_shards_ffa_placement3";
    public const string ingame_reward_shards_ffa_placement4 = "ingame_reward_shards_ffa_placement4";
    /// <summary>
    /// The 1vs1 series stops at placement 2, while the ffa series above runs to 4.
    /// </summary>
    public const string ingame_reward_shards_1vs1_placement1 = "ingame_reward_shards_1vs1_placement1";
    public const string ingame_reward_shards_1vs1_placement2 = "ingame_reward_shards_1vs1_placement2";
    public const string ingame_reward_shards_charxp_ratio = "ingame_reward_shards_charxp_ratio";

    /// <summary>
    /// The crowns placements run 1 through 4. The multiplier key below them shares the prefix but
    /// has no number.
    /// </summary>
    public const string ingame_reward_crowns_ffa_placement1 = "ingame_reward_crowns_ffa_placement1";
    public const string ingame_reward_crowns_ffa_placement2 = "ingame_reward_crowns_ffa_placement2";
    public const string ingame_reward_crowns_ffa_placement3 = "ingame_reward_crowns_ffa_placement3";
    public const string ingame_reward_crowns_ffa_placement4 = "ingame_reward_crowns_ffa_placement4";
    public const string ingame_reward_crowns_multiplier = "ingame_reward_crowns_multiplier";
    /// <summary>
    /// The cantina key placement rewards use the same 1 to 4 numbering as the other ffa series.
    /// </summary>
    public const string ingame_reward_cantinakey_ffa_placement1 = "ingame_reward_cantinakey_ffa_placement1";
    public const string ingame_reward_cantinakey_ffa_placement2 = "ingame_reward_cantinakey_ffa_placement2";
    public const string ingame_reward_cantinakey_ffa_placement3 = "ingame_reward_cantinakey_ffa_placement3";
    public const string ingame_reward_cantinakey_ffa_placement4 = "ingame_reward_cantinakey_ffa_placement4";

    /// <summary>
    /// The premium key placements 1 to 4 are followed by three team outcome keys for win, draw and
    /// lose.
    /// </summary>
    public const string ingame_reward_premiumkey_ffa_placement1 = "ingame_reward_premiumkey_ffa_placement1";
    public const string ingame_reward_premiumkey_ffa_placement2 = "ingame_reward_premiumkey_ffa_placement2";
    public const string ingame_reward_premiumkey_ffa_placement3 = "ingame_reward_premiumkey_ffa_placement3";
    public const string ingame_reward_premiumkey_ffa_placement4 = "ingame_reward_premiumkey_ffa_placement4";
    public const string ingame_reward_battlepass_token_team_win = "ingame_reward_battlepass_token_team_win";
    public const string ingame_reward_battlepass_token_team_draw = "ingame_reward_battlepass_token_team_draw";
    public const string ingame_reward_battlepass_token_team_lose = "ingame_reward_battlepass_token_team_lose";

    /// <summary>
    /// Battle pass token ffa placements 1 to 4, followed by the rumble rank series.
    /// </summary>
    public const string ingame_reward_battlepass_token_ffa_placement1 = "ingame_reward_battlepass_token_ffa_placement1";
    public const string ingame_reward_battlepass_token_ffa_placement2 = "ingame_reward_battlepass_token_ffa_placement2";
    public const string ingame_reward_battlepass_token_ffa_placement3 = "ingame_reward_battlepass_token_ffa_placement3";
    public const string ingame_reward_battlepass_token_ffa_placement4 = "ingame_reward_battlepass_token_ffa_placement4";
    /// <summary>
    /// Ten rank keys numbered 1 through 10 with no zero padding. Building prefix + rank for rank 10
    /// gives "..._rank10", and rank 11 or higher matches no key here.
    /// </summary>
    public const string ingame_reward_battlepass_token_rumble_rank1 = "ingame_reward_battlepass_token_rumble_rank1";
    public const string ingame_reward_battlepass_token_rumble_rank2 = "ingame_reward_battlepass_token_rumble_rank2";
    public const string ingame_reward_battlepass_token_rumble_rank3 = "ingame_reward_battlepass_token_rumble_rank3";
    public const string ingame_reward_battlepass_token_rumble_rank4 = "ingame_reward_battlepass_token_rumble_rank4";
    public const string ingame_reward_battlepass_token_rumble_rank5 = "ingame_reward_battlepass_token_rumble_rank5";
    public const string ingame_reward_battlepass_token_rumble_rank6 = "ingame_reward_battlepass_token_rumble_rank6";
    public const string ingame_reward_battlepass_token_rumble_rank7 = "ingame_reward_battlepass_token_rumble_rank7";
    public const string ingame_reward_battlepass_token_rumble_rank8 = "ingame_reward_battlepass_token_rumble_rank8";
    public const string ingame_reward_battlepass_token_rumble_rank9 = "ingame_reward_battlepass_token_rumble_rank9";
    public const string ingame_reward_battlepass_token_rumble_rank10 = "ingame_reward_battlepass_token_rumble_rank10";

    /// <summary>
    /// A single key ending in "topX", with no numbered series like the ranks around it.
    /// </summary>
    public const string ingame_reward_cantinabox_rumble_topX = "ingame_reward_cantinabox_rumble_topX";

    /// <summary>
    /// The fragment rank keys mirror the battle pass token rank series, also 1 through 10 without
    /// padding.
    /// </summary>
    public const string ingame_reward_earnedlootboxfragments_rumble_rank1 = "ingame_reward_earnedlootboxfragments_rumble_rank1";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank2 = "ingame_reward_earnedlootboxfragments_rumble_rank2";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank3 = "ingame_reward_earnedlootboxfragments_rumble_rank3";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank4 = "ingame_reward_earnedlootboxfragments_rumble_rank4";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank5 = "ingame_reward_earnedlootboxfragments_rumble_rank5";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank6 = "ingame_reward_earnedlootboxfragments_rumble_rank6";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank7 = "ingame_reward_earnedlootboxfragments_rumble_rank7";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank8 = "ingame_reward_earnedlootboxfragments_rumble_rank8";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank9 = "ingame_reward_earnedlootboxfragments_rumble_rank9";
    public const string ingame_reward_earnedlootboxfragments_rumble_rank10 = "ingame_reward_earnedlootboxfragments_rumble_rank10";

    /// <summary>
    /// These keys have no "ingame_reward_" prefix, unlike the reward keys above.
    /// </summary>
    public const string earnedlootboxfragments_needed_for_lootbox = "earnedlootboxfragments_needed_for_lootbox";
    public const string battlepass_token_needed_per_level = "battlepass_token_needed_per_level";
    public const string time_speedup_with_video = "time_speedup_with_video";
    public const string time_minutes_to_credit_conversion = "time_minutes_to_credit_conversion";
    #endregion

    #region Economy New Event Keys

    /// <summary>
    /// A single key, separated from the shard event keys below.
    /// </summary>
    public const string event_gamemode_newEventRewardID = "event_gamemode_newEventRewardID";

    /// <summary>
    /// The shard event keys share the prefix "event_gamemode_shardEvent", and the suffixes differ
    /// in case-sensitive camel case.
    /// </summary>
    public const string event_gamemode_shardEventItemID = "event_gamemode_shardEventItemID";
    public const string event_gamemode_shardEventMaxShards = "event_gamemode_shardEventMaxShards";
    public const string event_gamemode_shardEventShardsForLose = "event_gamemode_shardEventShardsForLose";
    public const string event_gamemode_shardEventShardsForWin = "event_gamemode_shardEventShardsForWin";
    public const string event_gamemode_shardEventShardsForDraw = "event_gamemode_shardEventShardsForDraw";

    /// <summary>
    /// The reward item keys are numbered 1 through 5 after an underscore, so a key for index 2 is
    /// "event_gamemode_rewardItemID_2".
    /// </summary>
    public const string event_gamemode_rewardItemID_1 = "event_gamemode_rewardItemID_1";
    public const string event_gamemode_rewardItemID_2 = "event_gamemode_rewardItemID_2";
    public const string event_gamemode_rewardItemID_3 = "event_gamemode_rewardItemID_3";
    public const string event_gamemode_rewardItemID_4 = "event_gamemode_rewardItemID_4";
    public const string event_gamemode_rewardItemID_5 = "event_gamemode_rewardItemID_5";

    /// <summary>
    /// The public and direct variants differ only in the middle word.
    /// </summary>
    public const string event_arenaroyale_public_borrow_maxplaycount = "event_arenaroyale_public_borrow_maxplaycount";
    public const string event_arenaroyale_direct_borrow_maxplaycount = "event_arenaroyale_direct_borrow_maxplaycount";

    /// <summary>
    /// The gamemodeID key repeats "gamemode" within its own text.
    /// </summary>
    public const string event_gamemode_gamemodeID = "event_gamemode_gamemodeID";

    /// <summary>
    /// The forge price keys are not one plain series. Besides _1 and _2, there are "_x10" and
    /// "_x10_2", so looping over a single numeric suffix reaches only part of them.
    /// </summary>
    public const string event_forge_rewardPoolID = "event_forge_rewardPoolID";
    public const string event_forge_dailyFreePriceID = "event_forge_dailyFreePriceID";
    public const string event_forge_priceID_1 = "event_forge_priceID_1";
    public const string event_forge_priceID_2 = "event_forge_priceID_2";
    public const string event_forge_priceID_x10 = "event_forge_priceID_x10";
    public const string event_forge_priceID_x10_2 = "event_forge_priceID_x10_2";

    /// <summary>
    /// The battle pass event keys share the prefix "event_battlepass_", and their suffixes use
    /// mixed camel and snake case.
    /// </summary>
    public const string event_battlepass_isPreSeason = "event_battlepass_isPreSeason";
    public const string event_battlepass_rewardPoolID = "event_battlepass_rewardPoolID";
    public const string event_battlepass_tierSkipPriceID = "event_battlepass_tierSkipPriceID";
    public const string event_battlepass_freeRewardClaimNeedsVideo = "event_battlepass_freeRewardClaimNeedsVideo";
    public const string event_battlepass_purchasePriceID1 = "event_battlepass_purchasePriceID1";
    public const string event_battlepass_purchasePriceID2 = "event_battlepass_purchasePriceID2";
    public const string event_battlepass_paid_extraShards = "event_battlepass_paid_extraShards";
    public const string event_battlepass_paid_lootboxSameTimeOpenCount = "event_battlepass_paid_lootboxSameTimeOpenCount";
    public const string event_battlepass_token_energy_itemID = "event_battlepass_token_energy_itemID";
    public const string event_battlepass_token_energy_doubler_itemID = "event_battlepass_token_energy_doubler_itemID";
    public const string event_battlepass_token_energy_max = "event_battlepass_token_energy_max";
    public const string event_battlepass_token_energy_paid_max = "event_battlepass_token_energy_paid_max";
    public const string event_battlepass_token_energy_regeneration_hours = "event_battlepass_token_energy_regeneration_hours";
    public const string event_battlepass_token_energy_regeneration_amount = "event_battlepass_token_energy_regeneration_amount";
    public const string event_battlepass_bonusRewardID = "event_battlepass_bonusRewardID";
    public const string event_battlepass_bonusRewardTokenRequired = "event_battlepass_bonusRewardTokenRequired";
    public const string event_battlepass_isMainEvent = "event_battlepass_isMainEvent";
    public const string event_specialCalendarEventType = "event_specialCalendarEventType";
    public const string event_battlepass_quests_dailymissions_missionCategoryID = "event_battlepass_quests_dailymissions_missionCategoryID";
    public const string event_battlepass_quests_dailymissions_count = "event_battlepass_quests_dailymissions_count";
    public const string event_battlepass_quests_dailymissions_count_free = "event_battlepass_quests_dailymissions_count_free";
    public const string event_battlepass_quests_missionEventID_challenge = "event_battlepass_quests_missionEventID_challenge";
    public const string event_battlepass_quests_missionEventID_featured = "event_battlepass_quests_missionEventID_featured";
    /// <summary>
    /// Weekly mission keys are numbered 1 through 6 after an underscore; no weekly_0 or weekly_7
    /// exists.
    /// </summary>
    public const string event_battlepass_quests_missionEventID_weekly_1 = "event_battlepass_quests_missionEventID_weekly_1";
    public const string event_battlepass_quests_missionEventID_weekly_2 = "event_battlepass_quests_missionEventID_weekly_2";
    public const string event_battlepass_quests_missionEventID_weekly_3 = "event_battlepass_quests_missionEventID_weekly_3";
    public const string event_battlepass_quests_missionEventID_weekly_4 = "event_battlepass_quests_missionEventID_weekly_4";
    public const string event_battlepass_quests_missionEventID_weekly_5 = "event_battlepass_quests_missionEventID_weekly_5";
    public const string event_battlepass_quests_missionEventID_weekly_6 = "event_battlepass_quests_missionEventID_weekly_6";
    public const string event_battlepass_eventCurrencyItemID = "event_battlepass_eventCurrencyItemID";
    /// <summary>
    /// The conversion rate key shares its prefix with the currency item id key above.
    /// </summary>
    public const string event_battlepass_eventCurrencyToShardConversionRate = "event_battlepass_eventCurrencyToShardConversionRate";

    /// <summary>
    /// Daily video, daily login and missions each get their own key prefix.
    /// </summary>
    public const string event_dailyvideo_rewardPoolID = "event_dailyvideo_rewardPoolID";

    /// <summary>
    /// The paid tier key shares the event_dailylogin prefix with the reward pool key.
    /// </summary>
    public const string event_dailylogin_rewardPoolID = "event_dailylogin_rewardPoolID";
    public const string event_dailylogin_paidTierPricePoolID = "event_dailylogin_paidTierPricePoolID";
    
    /// <summary>
    /// The missions keys close this region of event keys.
    /// </summary>
    public const string event_missions_missionCategory = "event_missions_missionCategory";
    public const string event_missions_finalRewardPoolID = "event_missions_finalRewardPoolID";
    #endregion

    #region Borrowing Keys
    /// <summary>
    /// The first price key has no digit, and the rest run from 2 to 5. A numbered lookup must
    /// special-case index 1: index 1 is event_borrowing_price, index 4 is event_borrowing_price4.
    /// </summary>
    public const string event_borrowing_price = "event_borrowing_price";
    public const string event_borrowing_price2 = "event_borrowing_price2";
    public const string event_borrowing_price3 = "event_borrowing_price3";
    public const string event_borrowing_price4 = "event_borrowing_price4";
    public const string event_borrowing_price5 = "event_borrowing_price5";
    /// <summary>
    /// The min and max pairs for rarity and level differ only in the "min"/"max" prefix of the last
    /// segment.
    /// </summary>
    public const string event_borrowing_dailyLimit = "event_borrowing_dailyLimit";
    public const string event_borrowing_minNFTRarity = "event_borrowing_minNFTRarity";
    public const string event_borrowing_maxNFTRarity = "event_borrowing_maxNFTRarity";
    public const string event_borrowing_minNFTLevel = "event_borrowing_minNFTLevel";
    public const string event_borrowing_maxNFTLevel = "event_borrowing_maxNFTLevel";
    #endregion

    #region Character/Weapon Power Level Keys
    /// <summary>
    /// The two weapon keys keep the "ingame_" prefix used by the reward keys above.
    /// </summary>
    public const string ingame_reward_weapon_xp_dmg_conversion = "ingame_reward_weapon_xp_dmg_conversion";
    public const string ingame_weapon_wear_per_match = "ingame_weapon_wear_per_match";

    //Talent Tree
    public const string character_talent_max_level = "character_talent_max_level";
    /// <summary>
    /// The talent keys share the prefix "character_talent_".
    /// </summary>
    public const string character_talent_perk_plus_level = "character_talent_perk_plus_level";
    public const string character_talent_max_category_to_learn = "character_talent_max_category_to_learn";

    /// <summary>
    /// The key text repeats the identifier exactly.
    /// </summary>
    public const string character_borrow_limit = "character_borrow_limit";
    #endregion

    #region Arena Keys
    /// <summary>
    /// The arena keys share the prefix "arena_royale_".
    /// </summary>
    public const string arena_royale_daily_match_count = "arena_royale_daily_match_count";

    /// <summary>
    /// The three borrower keys differ only in their last segment.
    /// </summary>
    public const string arena_royale_borrower_split_crown = "arena_royale_borrower_split_crown";
    public const string arena_royale_borrower_split_score = "arena_royale_borrower_split_score";
    public const string arena_royale_borrower_trophy_multiplier = "arena_royale_borrower_trophy_multiplier";

    /// <summary>
    /// The score keys run alongside the GAMEPLAY_MOST_* ints above by name, and are kept here as
    /// separate string constants.
    /// </summary>
    public const string arena_royale_score_weapon_dmg_conversion = "arena_royale_score_weapon_dmg_conversion";
    public const string arena_royale_score_mvp = "arena_royale_score_mvp";
    public const string arena_royale_score_svp = "arena_royale_score_svp";
    public const string arena_royale_score_firstblood = "arena_royale_score_firstblood";
    public const string arena_royale_score_lastblood = "arena_royale_score_lastblood";
    public const string arena_royale_score_most_damage_dealt = "arena_royale_score_most_damage_dealt";
    public const string arena_royale_score_most_assists = "arena_royale_score_most_assists";
    public const string arena_royale_score_most_killstreaks = "arena_royale_score_most_killstreaks";
    public const string arena_royale_score_most_healed = "arena_royale_score_most_healed";
    public const string arena_royale_score_most_energy_regenerated = "arena_royale_score_most_energy_regenerated";
    public const string arena_royale_score_longest_time_alive = "arena_royale_score_longest_time_alive";
    public const string arena_royale_score_longest_distance_walked = "arena_royale_score_longest_distance_walked";

    /// <summary>
    /// The rumble score keys insert "rumble_" after the arena prefix, so they never collide with
    /// the plain score keys.
    /// </summary>
    public const string arena_royale_rumble_score_weapon_dmg_conversion = "arena_royale_rumble_score_weapon_dmg_conversion";
    public const string arena_royale_rumble_score_distance_walked_meter = "arena_royale_rumble_score_distance_walked_meter";
    public const string arena_royale_rumble_score_stars_collected_count = "arena_royale_rumble_score_stars_collected_count";
    public const string arena_royale_rumble_score_kills_count = "arena_royale_rumble_score_kills_count";

    /// <summary>
    /// The leaderboard keys use the event_arenaroyale prefix, without the underscore between
    /// "arena" and "royale" that the keys above have.
    /// </summary>
    public const string event_arenaroyale_leaderboardPoolID = "event_arenaroyale_leaderboardPoolID";
    public const string event_arenaroyale_premium_leaderboardPoolID = "event_arenaroyale_premium_leaderboardPoolID";
    public const string event_arenaroyale_premium_playerLimit = "event_arenaroyale_premium_playerLimit";
    public const string event_arenaroyale_premium_pricePoolID = "event_arenaroyale_premium_pricePoolID";

    /// <summary>
    /// The guest crown limit key uses camel case after "guest_".
    /// </summary>
    public const string guest_crownEarnLimit = "guest_crownEarnLimit";
    /// <summary>
    /// Its value "namechange" does not follow the identifier, unlike most keys in this class, whose
    /// text repeats their own name.
    /// </summary>
    public const string changeNickNamePricePoolId = "namechange";
    /// <summary>
    /// These remaining keys each repeat their identifier as text.
    /// </summary>
    public const string weapon_sacrifice_cost_per_xp_gained = "weapon_sacrifice_cost_per_xp_gained";
    public const string use_guest_template_account = "use_guest_template_account";
    public const string borrow_unavailable_time_before_expire = "borrow_unavailable_time_before_expire";
    #endregion

    #region Matchmaking Keys
    /// <summary>
    /// The matchmaking keys keep uppercase segments such as "K_MAX" and "MMR", and the default
    /// case-sensitive comparison treats "k_max" as a different key.
    /// </summary>
    public const string matchmaking_K_MAX = "matchmaking_K_MAX";
    public const string matchmaking_K_MIN = "matchmaking_K_MIN";
    public const string matchmaking_K_MAX_GAMES = "matchmaking_K_MAX_GAMES";
    public const string matchmaking_MMR_10X_SCORE_DELTA = "matchmaking_MMR_10X_SCORE_DELTA";
    public const string matchmaking_MMR_WEAPON_START = "matchmaking_MMR_WEAPON_START";
    public const string matchmaking_MMR_CHAR_START = "matchmaking_MMR_CHAR_START";
    public const string matchmaking_MMR_WEAPON_MINIMUM = "matchmaking_MMR_WEAPON_MINIMUM";
    public const string matchmaking_MMR_CHAR_MINIMUM = "matchmaking_MMR_CHAR_MINIMUM";
    public const string matchmaking_FILTERING_TYPE = "matchmaking_FILTERING_TYPE";
    public const string matchmaking_ORDERING_TYPE = "matchmaking_ORDERING_TYPE";
    public const string matchmaking_BALANCING_TYPE = "matchmaking_BALANCING_TYPE";
    public const string matchmaking_MATCHES_PLAYED_SEGMENTS = "matchmaking_MATCHES_PLAYED_SEGMENTS";
    public const string matchmaking_POWER_SEGMENTS = "matchmaking_POWER_SEGMENTS";

    /// <summary>
    /// The four power multiplier keys differ only in their last two segments.
    /// </summary>
    public const string power_calculation_multiplier_character_level = "power_calculation_multiplier_character_level";
    public const string power_calculation_multiplier_character_tier = "power_calculation_multiplier_character_tier";
    public const string power_calculation_multiplier_weapon_level = "power_calculation_multiplier_weapon_level";
    public const string power_calculation_multiplier_weapon_rank = "power_calculation_multiplier_weapon_rank";
    #endregion

    #region Mission/Brain Keys

    /// <summary>
    /// The two milestone ids are literals written directly in the list rather than named constants,
    /// so a search by constant name will not find where they come from.
    /// </summary>
    public static readonly ReadOnlyCollection<string> INITIAL_MILESTONES = new ReadOnlyCollection<string>(
        new List<string> { "initial2",
                           "initial4" });
    /// <summary>
    /// Lists GAME_ITEM_SHARDS then GAME_ITEM_CROWN, so index 0 is "Shards" and index 1 is "Crown".
    /// </summary>
    public static readonly ReadOnlyCollection<string> CHARACTER_UPGRADE_ITEMS = new ReadOnlyCollection<string>(
        new List<string> { GAME_ITEM_SHARDS, GAME_ITEM_CROWN });

    /// <summary>
    /// Six race ids in the order Cat, Tiger, Croco, Bear, Rabbit, Ape. This order differs from the
    /// GAME_ITEM_RaceToken_* constants above, so any code that pairs the two by index must follow
    /// this list's own order.
    /// </summary>
    public static readonly ReadOnlyCollection<string> CHARACTER_RACE_IDS = new ReadOnlyCollection<string>(
        new List<string> { "Cat",
                           "Tiger",
                           "Croco",
                           "Bear",
                           "Rabbit",
                           "Ape" });
    /// <summary>
    /// Declared as decimal, so it can be assigned to a decimal without a cast. The integer literal
    /// 2 becomes the decimal value at build time.
    /// </summary>
    public const decimal TUTORIAL_BOT_MATCHES_DEFAULT = 2;

    /// <summary>
    /// The values refer to mission constants declared further down. That works because they are
    /// const and fixed at build time; a static readonly value would be read before its own
    /// initializer runs and arrive here as null. The dictionary has sixteen entries. Looking up an
    /// item without one, such as GAME_ITEM_CANTINA_KEY, throws KeyNotFoundException through the
    /// indexer, while TryGetValue returns false.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, string> EARNITEM_MISSION_MAPPING = new ReadOnlyDictionary<string, string>(
     new Dictionary<string, string>() {
            {GAME_ITEM_SHARDS, mission_meta_earn_item_Shards },
            {GAME_ITEM_CREDIT, mission_meta_earn_item_Credit },
            {GAME_ITEM_CROWN, mission_meta_earn_item_Crown },
            {GAME_ITEM_CAREER_POINTS, mission_meta_earn_item_CareerPoints },
            {GAME_ITEM_BATTLEPASS_TOKEN, mission_meta_earn_item_BattlePassToken },
            {GAME_ITEM_BATTLEPASS_DOUBLER, mission_meta_earn_item_BattlePassTokenDoubler },
            {GAME_ITEM_WeaponBoxKey, mission_meta_earn_item_WeaponBoxKey },
            {GAME_ITEM_WeaponBoxEpicKey, mission_meta_earn_item_WeaponBoxEpicKey },
            {GAME_ITEM_WeaponBoxNFTArsenalXKey, mission_meta_earn_item_WeaponBoxNFTArsenalXKey},
            {GAME_ITEM_RaceToken_Universal, mission_meta_earn_item_RaceToken_Universal },
            {GAME_ITEM_RaceToken_Tiger, mission_meta_earn_item_RaceToken_Tiger },
            {GAME_ITEM_RaceToken_Bear, mission_meta_earn_item_RaceToken_Bear },
            {GAME_ITEM_RaceToken_Cat, mission_meta_earn_item_RaceToken_Cat },
            {GAME_ITEM_RaceToken_Croco, mission_meta_earn_item_RaceToken_Croco },
            {GAME_ITEM_RaceToken_Rabbit, mission_meta_earn_item_RaceToken_Rabbit },
            {GAME_ITEM_RaceToken_Ape, mission_meta_earn_item_RaceToken_Ape }});

    /// <summary>
    /// Six entries whose keys are all also keys of the earn mapping. A duplicate key in any of
    /// these initializers would throw ArgumentException during type initialization, which surfaces
    /// as TypeInitializationException on first access to a non-const member of this class.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, string> USEITEM_MISSION_MAPPING = new ReadOnlyDictionary<string, string>(
        new Dictionary<string, string>() {
            {GAME_ITEM_SHARDS, mission_meta_use_item_Shards },
            {GAME_ITEM_CREDIT, mission_meta_use_item_Credit },
            {GAME_ITEM_CROWN, mission_meta_use_item_Crown },
            {GAME_ITEM_WeaponBoxKey, mission_meta_use_item_WeaponBoxKey },
            {GAME_ITEM_WeaponBoxEpicKey, mission_meta_use_item_WeaponBoxEpicKey },
            {GAME_ITEM_WeaponBoxNFTArsenalXKey, mission_meta_use_item_WeaponBoxNFTArsenalXKey}
        });

    /// <summary>
    /// Keyed by shop category text, not item id, and all five SHOP_CATEGORY_* constants appear.
    /// Lookups use the default string comparer, so "Offer" would not find the "offer" entry.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, string> PURCHASECATEGORY_MISSION_MAPPING = new ReadOnlyDictionary<string, string>(
        new Dictionary<string, string>() {
            {SHOP_CATEGORY_CANTINA_BOX, mission_meta_shop_purchase_cantina_box },
            {SHOP_CATEGORY_CHARACTER_TOKEN, mission_meta_shop_purchase_character_token },
            {SHOP_CATEGORY_TOPUP_SHARDS, mission_meta_shop_purchase_character_topup_shards },
            {SHOP_CATEGORY_TOPUP_CREDIT, mission_meta_shop_purchase_character_topup_credit },
            {SHOP_CATEGORY_OFFER, mission_meta_shop_purchase_character_offer } });

    public static readonly ReadOnlyCollection<EnumTransactionType> SHOP_TRANSACTION_TYPES = new ReadOnlyCollection<EnumTransactionType>(
        new List<EnumTransactionType>
        {
            EnumTransactionType.ShopDataPurchase,
            EnumTransactionType.ShopPurchaseCantinaBox,
            EnumTransactionType.ShopPurchaseTopUp,
            EnumTransactionType.ShopPurchaseTopUp,
            EnumTransactionType.ShopPurchaseOffer
        });

    /// <summary>
    /// The mission key values drop the "mission_" prefix of their identifiers:
    /// mission_ingame_play_match holds "ingame_play_match". Any text compared against these uses
    /// the value, so search by the text.
    /// </summary>
    public const string mission_ingame_play_match = "ingame_play_match";
    public const string mission_ingame_win_match = "ingame_win_match";
    public const string mission_ingame_defeat_enemies = "ingame_defeat_enemies";
    public const string mission_ingame_deal_damage = "ingame_deal_damage";
    public const string mission_ingame_gain_doublekills = "ingame_gain_doublekills";
    public const string mission_ingame_gain_teamkills = "ingame_gain_teamkills";
    public const string mission_ingame_use_ultimate = "ingame_use_ultimate";
    public const string mission_ingame_kill_with_ultimate = "ingame_kill_with_ultimate";
    public const string mission_ingame_kill_from_grass = "ingame_kill_from_grass";
    public const string mission_ingame_kill_distance_far = "ingame_kill_distance_far";
    public const string mission_ingame_kill_distance_close = "ingame_kill_distance_close";
    public const string mission_ingame_heal = "ingame_heal";
    public const string mission_ingame_shield_regenerate = "ingame_shield_regenerate";
    public const string mission_ingame_mvp = "ingame_mvp";
    public const string mission_ingame_rumble_collect_stars = "ingame_rumble_collect_stars";
    /// <summary>
    /// The top-N keys use unpadded numbers 10, 5, 4, 3, 2 and 1, unlike the zero-padded leaderboard
    /// keys further down.
    /// </summary>
    public const string mission_ingame_finish_in_top_10 = "ingame_finish_in_top_10";
    public const string mission_ingame_finish_in_top_5 = "ingame_finish_in_top_5";
    public const string mission_ingame_finish_in_top_4 = "ingame_finish_in_top_4";
    public const string mission_ingame_finish_in_top_3 = "ingame_finish_in_top_3";
    public const string mission_ingame_finish_in_top_2 = "ingame_finish_in_top_2";
    public const string mission_ingame_finish_in_top_1 = "ingame_finish_in_top_1";
    /// <summary>
    /// Each value is "ingame_kill_with_ultimate_" followed by a CHARACTER_SKILL_* string, so these
    /// can be matched by that prefix plus the skill key.
    /// </summary>
    public const string mission_ingame_kill_with_ultimate_FreeCharacter1_Skill = "ingame_kill_with_ultimate_FreeCharacter1_Skill";
    public const string mission_ingame_kill_with_ultimate_FreeCharacter2_Skill = "ingame_kill_with_ultimate_FreeCharacter2_Skill";
    public const string mission_ingame_kill_with_ultimate_FreeCharacter3_Skill = "ingame_kill_with_ultimate_FreeCharacter3_Skill";
    public const string mission_ingame_kill_with_ultimate_FreeCharacter4_Skill = "ingame_kill_with_ultimate_FreeCharacter4_Skill";
    public const string mission_ingame_kill_with_ultimate_FreeCharacter5_Skill = "ingame_kill_with_ultimate_FreeCharacter5_Skill";
    public const string mission_ingame_kill_with_ultimate_FreeCharacter6_Skill = "ingame_kill_with_ultimate_FreeCharacter6_Skill";
    /// <summary>
    /// The meta mission values start with "meta_", and the ingame ones above start with "ingame_".
    /// </summary>
    public const string mission_meta_login = "meta_login";
    public const string mission_meta_hire = "meta_hire";
    /// <summary>
    /// The hire-level thresholds are 5, 7, 10, 12 and 15. A threshold not in that list has no key
    /// here.
    /// </summary>
    public const string mission_meta_hire_level5_and_above = "meta_hire_level5_and_above";
    public const string mission_meta_hire_level7_and_above = "meta_hire_level7_and_above";
    public const string mission_meta_hire_level10_and_above = "meta_hire_level10_and_above";
    public const string mission_meta_hire_level12_and_above = "meta_hire_level12_and_above";
    public const string mission_meta_hire_level15_and_above = "meta_hire_level15_and_above";
    public const string mission_meta_character_upgrade_count = "meta_character_upgrade_count";
    public const string mission_meta_character_upgrade_to_level = "meta_character_upgrade_to_level";
    public const string mission_meta_character_talent_learn = "meta_character_talent_learn";
    public const string mission_meta_character_talent_reach_level = "meta_character_talent_reach_level";
    public const string mission_meta_character_talent_reset = "meta_character_talent_reset";
    public const string mission_meta_character_mastery_level = "meta_character_mastery_level";
    public const string mission_meta_weapon_upgrade_count = "meta_weapon_upgrade_count";
    public const string mission_meta_weapon_upgrade_to_level = "meta_weapon_upgrade_to_level";
    public const string mission_meta_weapon_forge = "meta_weapon_forge";
    /// <summary>
    /// Forge keys cover 2, 3 and 4 stars; the fuse keys below run from 2 to 6 stars.
    /// </summary>
    public const string mission_meta_weapon_forge_2stars = "meta_weapon_forge_2stars";
    public const string mission_meta_weapon_forge_3stars = "meta_weapon_forge_3stars";
    public const string mission_meta_weapon_forge_4stars = "meta_weapon_forge_4stars";
    public const string mission_meta_weapon_fuse = "meta_weapon_fuse";
    public const string mission_meta_weapon_fuse_to_2stars = "meta_weapon_fuse_to_2stars";
    public const string mission_meta_weapon_fuse_to_3stars = "meta_weapon_fuse_to_3stars";
    public const string mission_meta_weapon_fuse_to_4stars = "meta_weapon_fuse_to_4stars";
    public const string mission_meta_weapon_fuse_to_5stars = "meta_weapon_fuse_to_5stars";
    public const string mission_meta_weapon_fuse_to_6stars = "meta_weapon_fuse_to_6stars";
    public const string mission_meta_weapon_mastery_level = "meta_weapon_mastery_level";
    public const string mission_meta_mission_complete = "meta_mission_complete";
    /// <summary>
    /// The battle pass completion keys add a suffix to "meta_mission_complete_bp_", and the plain
    /// key without a suffix is separate.
    /// </summary>
    public const string mission_meta_mission_complete_bp_daily = "meta_mission_complete_bp_daily";
    public const string mission_meta_mission_complete_bp_weekly = "meta_mission_complete_bp_weekly";
    public const string mission_meta_mission_complete_bp_featured = "meta_mission_complete_bp_featured";
    public const string mission_meta_mission_complete_bp_milestones = "meta_mission_complete_bp_milestones";
    public const string mission_meta_mission_complete_bp_challenge = "meta_mission_complete_bp_challenge";
    public const string mission_meta_open_lootbox = "meta_open_lootbox";
    public const string mission_meta_shop_collect_free_items = "meta_shop_collect_free_items";
    public const string mission_meta_battlepass_reach_tier = "meta_battlepass_reach_tier";
    /// <summary>
    /// The thresholds are zero-padded to three digits, from top500 down to top001, so ordinal text
    /// order matches numeric order. A key built from an unpadded number, such as
    /// "meta_arena_leaderboard_top" + 5, gives "top5" and matches none of them.
    /// </summary>
    public const string mission_meta_arena_leaderboard_top500 = "meta_arena_leaderboard_top500";
    public const string mission_meta_arena_leaderboard_top250 = "meta_arena_leaderboard_top250";
    public const string mission_meta_arena_leaderboard_top100 = "meta_arena_leaderboard_top100";
    public const string mission_meta_arena_leaderboard_top050 = "meta_arena_leaderboard_top050";
    public const string mission_meta_arena_leaderboard_top030 = "meta_arena_leaderboard_top030";
    public const string mission_meta_arena_leaderboard_top025 = "meta_arena_leaderboard_top025";
    public const string mission_meta_arena_leaderboard_top020 = "meta_arena_leaderboard_top020";
    public const string mission_meta_arena_leaderboard_top015 = "meta_arena_leaderboard_top015";
    public const string mission_meta_arena_leaderboard_top010 = "meta_arena_leaderboard_top010";
    public const string mission_meta_arena_leaderboard_top005 = "meta_arena_leaderboard_top005";
    public const string mission_meta_arena_leaderboard_top003 = "meta_arena_leaderboard_top003";
    public const string mission_meta_arena_leaderboard_top002 = "meta_arena_leaderboard_top002";
    public const string mission_meta_arena_leaderboard_top001 = "meta_arena_leaderboard_top001";
    /// <summary>
    /// Each value is "meta_earn_item_" followed by an exact item id. For every key of
    /// EARNITEM_MISSION_MAPPING, the prefix plus the key gives the mapped value: "meta_earn_item_"
    /// + GAME_ITEM_CROWN equals mission_meta_earn_item_Crown.
    /// </summary>
    public const string mission_meta_earn_item_Shards = "meta_earn_item_Shards";
    public const string mission_meta_earn_item_Credit = "meta_earn_item_Credit";
    public const string mission_meta_earn_item_Crown = "meta_earn_item_Crown";
    public const string mission_meta_earn_item_CareerXP = "meta_earn_item_CareerXP";
    public const string mission_meta_earn_item_CareerPoints = "meta_earn_item_CareerPoints";
    public const string mission_meta_earn_item_ArenaTrophy = "meta_earn_item_ArenaTrophy";
    public const string mission_meta_earn_item_ArenaScore = "meta_earn_item_ArenaScore";
    public const string mission_meta_earn_item_BattlePassToken = "meta_earn_item_BattlePassToken";
    public const string mission_meta_earn_item_BattlePassTokenDoubler = "meta_earn_item_BattlePassTokenDoubler";
    public const string mission_meta_earn_item_WeaponBoxKey = "meta_earn_item_WeaponBoxKey";
    public const string mission_meta_earn_item_WeaponBoxEpicKey = "meta_earn_item_WeaponBoxEpicKey";
    public const string mission_meta_earn_item_WeaponBoxNFTArsenalXKey = "meta_earn_item_WeaponBoxNFTArsenalXKey";
    public const string mission_meta_earn_item_RaceToken_Universal = "meta_earn_item_RaceToken_Universal";
    public const string mission_meta_earn_item_RaceToken_Tiger = "meta_earn_item_RaceToken_Tiger";
    public const string mission_meta_earn_item_RaceToken_Bear = "meta_earn_item_RaceToken_Bear";
    public const string mission_meta_earn_item_RaceToken_Cat = "meta_earn_item_RaceToken_Cat";
    public const string mission_meta_earn_item_RaceToken_Croco = "meta_earn_item_RaceToken_Croco";
    public const string mission_meta_earn_item_RaceToken_Rabbit = "meta_earn_item_RaceToken_Rabbit";
    public const string mission_meta_earn_item_RaceToken_Ape = "meta_earn_item_RaceToken_Ape";
    /// <summary>
    /// The use-item values follow the same rule with the prefix "meta_use_item_", and all six are
    /// values of USEITEM_MISSION_MAPPING.
    /// </summary>
    public const string mission_meta_use_item_Shards = "meta_use_item_Shards";
    public const string mission_meta_use_item_Credit = "meta_use_item_Credit";
    public const string mission_meta_use_item_Crown = "meta_use_item_Crown";
    public const string mission_meta_use_item_WeaponBoxKey = "meta_use_item_WeaponBoxKey";
    public const string mission_meta_use_item_WeaponBoxEpicKey = "meta_use_item_WeaponBoxEpicKey";
    public const string mission_meta_use_item_WeaponBoxNFTArsenalXKey = "meta_use_item_WeaponBoxNFTArsenalXKey";
    /// <summary>
    /// The topup and offer values contain "character_" even though the matching shop categories do
    /// not: SHOP_CATEGORY_OFFER ("offer") maps to "meta_shop_purchase_character_offer". These keys
    /// therefore cannot be rebuilt by adding a prefix to the category.
    /// </summary>
    public const string mission_meta_shop_purchase = "meta_shop_purchase";
    public const string mission_meta_shop_purchase_iap = "meta_shop_purchase_iap";
    public const string mission_meta_shop_purchase_cantina_box = "meta_shop_purchase_cantina_box";
    public const string mission_meta_shop_purchase_character_token = "meta_shop_purchase_character_token";
    public const string mission_meta_shop_purchase_character_topup_shards = "meta_shop_purchase_character_topup_shards";
    public const string mission_meta_shop_purchase_character_topup_credit = "meta_shop_purchase_character_topup_credit";
    public const string mission_meta_shop_purchase_character_offer = "meta_shop_purchase_character_offer";

    /// <summary>
    /// The four target type values are lowercase snake case, and two of them end in "_one_match".
    /// </summary>
    public const string MissionTargetType_sum = "sum";
    public const string MissionTargetType_highest = "highest";
    public const string MissionTargetType_lowest_one_match = "lowest_one_match";
    public const string MissionTargetType_highest_one_match = "highest_one_match";

    /// <summary>
    /// The two lootbox speedup keys use different prefixes, so they share no common prefix for
    /// lookup.
    /// </summary>
    public const string adplacement_lootbox_speedup_limit = "adplacement_lootbox_speedup_limit";
    public const string first_earned_lootboxes_free_to_speedup = "first_earned_lootboxes_free_to_speedup";


    #endregion

    #region Weapon Sacrifice
    /// <summary>
    /// The sacrifice base XP key differs from weapon_sacrifice_cost_per_xp_gained further up only
    /// by its suffix.
    /// </summary>
    public const string weapon_sacrifice_base_xp = "weapon_sacrifice_base_xp";
    #endregion

    #region Character Breeding
    /// <summary>
    /// The hatching key spells its unit, "days", inside the text.
    /// </summary>
    public const string breed_hatching_time_days = "breed_hatching_time_days";
    #endregion

    #region Character Upgrade Event Mechanics
    /// <summary>
    /// The enable key and the discount rate key sit in one region but share no prefix.
    /// </summary>
    public const string character_upgrade_discount_event_logic_enabled = "character_upgrade_discount_event_logic_enabled";
    public const string event_upgradecost_discount_rate = "event_upgradecost_discount_rate";
    #endregion

    #region VIP Subscription
    /// <summary>
    /// The three VIP keys share the prefix "vip_subscription_".
    /// </summary>
    public const string vip_subscription_duration_days = "vip_subscription_duration_days";
    public const string vip_subscription_openlootbox_same_time_count = "vip_subscription_openlootbox_same_time_count";
    public const string vip_subscription_extra_shard_percent = "vip_subscription_extra_shard_percent";

    #endregion
}
