/*
 * Response that bundles an account's full state in one payload: account, characters, talents,
 * inventory, loadouts, weapons, events, shop, arena, daily, inbox and mission data. It is nested
 * as HomeScreenInfo in CreateMegaNewAccountResp and InitGameDatasResp. Because it is a
 * BaseResponse, setting its own ErrorCode also applies the 208 status and writes the log line.
 */
using static VerkoSdk.VerkoClient;
using Common.Data.Entities;
using Common.Dto.Event;

namespace Common.Dto;

public class GetUserAllDataResponse : BaseResponse
{
    public AccountData AccountData { get; set; }
    public List<NFTCharacterData> CharactersData { get; set; }
    public List<CharacterTalentCloudData> CharacterTalents { get; set; }
    public IEnumerable<ItemAmount> Inventory { get; set; }
    /// <summary>
    /// Marked Obsolete, so any code that uses it gets a compiler warning.
    /// </summary>
    [Obsolete]
    public string SelectedCharacterId { get; set; }
    public List<BattlePassCloudData> BattlePasses { get; set; }
    public AccountBanStatus AccountBanStatus { get; set; }
    public List<AccountReportedReason> AccountReportedReasons { get; set; }
    public List<Dto.Player.AccountLoadoutDto> LoadOuts { get; set; }
    public List<WeaponCloudData> Weapons { get; set; }
    public List<EarnedLootboxCloudData> EarnedLootboxes { get; set; }
    public List<GameModeEventCloudData> GameModeEvents { get; set; }
    public List<ShopInfoCloudData> ShopInfos { get; set; }
    public List<ShopTotalSupplyCloudData> ShopTotalSupplyInfos { get; set; }
    public List<ArenaCloudData> Arenas { get; set; }
    /// <summary>
    /// ArenaBattles and ArenaCharacterBattles share one element type; only the property name tells
    /// the two lists apart.
    /// </summary>
    public List<ArenaBattleCloudData> ArenaBattles { get; set; }
    public List<ArenaBattleCloudData> ArenaCharacterBattles { get; set; }
    public DailyVideoCloudData DailyVideo { get; set; }
    public List<DailyLoginCloudData> DailyLogins { get; set; }
    public List<WeaponForgeCloudData> WeaponForges { get; set; }
    public List<BorrowingEventCloudData> BorrowingEvents { get; set; }
    public List<AdPlacementCloudData> AdPlacements { get; set; }
    public List<MissionEventCloudData> MissionEvents { get; set; }
    public List<MissionEventMissionCloudData> MissionEventMissions { get; set; }
    public decimal EarnedCrowns { get; set; }
    public List<InboxMessageCloudData> InboxMessages { get; set; }
    public List<GetEventSetupsData>EventSetups { get; set; }
    public List<BattlePassDailyMissionData> BattlePassDailyMissionDatas { get; set; }
    public List<BattlePassDailyMissionCloudData> BattlePassDailyMissionCloudDatas { get; set; }
    public List<CharacterHatchingCloudData> CharacterHatchings { get; set; }
    public List<AccountCharacterSkinCloudData> CharacterSkins { get; set; }
    
    /// <summary>
    /// These are plain string ids, unlike the ShopInfos entries, which carry purchase counts.
    /// </summary>
    public List<string> ActualShopOfferIds { get; set; }
    public bool IsEvicted { get; set; }
}
