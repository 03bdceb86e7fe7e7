/*
 * Carries one store transaction through the store service. It holds the account, NFT and store
 * item ids, description, transaction type, platform and parameters, and what to reward and burn.
 * It also holds named price and reward pools with repeat counts, item multipliers, weapon,
 * character and battle-pass changes, an optional IAP receipt and a deferred AtomicOperation. The
 * constructor fills every list with an empty instance, so callers can append without null checks.
 * Transaction, Operations and ReceiptOperation are marked JsonIgnore and are skipped when
 * Newtonsoft.Json serializes the object.
 */
using Common.Data.Entities;
using Common.Data.Entities.GameContext;
using Common.Services;
using Newtonsoft.Json;

namespace Common.Dto.Store;

public class StoreServiceDto
{
    // 상점 서비스 외부에서 입력하는 정보
    public StoreServiceDto(string accountId,
        string nftId,
        string description,
        EnumTransactionType transactionType,
        EnumPlatform platform,
        AccountTransactionParams transactionParams,
        bool isRollback = false)
    {
        AccountId = accountId;
        NftId = nftId;
        Description = description;
        TransactionParams = transactionParams;
        TransactionType = transactionType;
        Platform = platform;
        // ToBurn and ToReward start as separate empty BurnRewardDeltas, each with four empty
        // lists. Transaction, AtomicOperation, StoreItemId, Receipt and ReceiptOperation stay null
        // until a caller sets them.
        ToBurn = new BurnRewardDeltas();
        PricePools = new();
        RewardPools = new();
        ToReward = new BurnRewardDeltas();
        // IsRollback is init-only, so it can be set only here or in an object initializer, never
        // later.
        IsRollback = isRollback;
        WeaponDataChanges = new List<ChangeWeaponDataDto>();
        CharacterDataChanges = new List<ChangeCharacterDataDto>();
        ItemMultipliers = new List<ItemMultiplier>();
        BurnItemMultipliers = new List<ItemMultiplier>();
        MissionParameters = new MissionParameters();
        Operations = new List<Operation>();
        BattlePassData = new ChangeBattlePassDataDto();
    }

    public string AccountId { get; set; }
    public string Description { get; set; }
    public AccountTransactionParams TransactionParams { get; set; }
    public EnumTransactionType TransactionType { get; set; }
    public EnumPlatform Platform { get; set; }

    // 골드, 캐릭터 등 획득해야 하는 재화
    public BurnRewardDeltas ToReward { get; set; }

    // 블록체인으로 보상받으면 소각해야 하는 아이템
    public BurnRewardDeltas ToBurn { get; set; }

    // 롤백 활성화 여부
    public bool IsRollback { get; init; }
    
    // 아이템 개별 소각 멀티플라이어
    public List<ItemMultiplier> BurnItemMultipliers { get; set; }
    
    // 아이템 멀티플라이어
    public List<ItemMultiplier> ItemMultipliers { get; set; }

    /// <summary>
    /// A deferred step that returns a BaseResponse task. It is null unless a caller assigns it, so
    /// check it before invoking.
    /// </summary>
    public Func<Task<BaseResponse>> AtomicOperation { get; set; }

    public MissionParameters MissionParameters { get; set; }

    public int AddEarnedLootboxCount { get; set; } = 0;

    /// <summary>
    /// Names a price entry to burn and how many times. BurnIterations defaults to 1, so a PricePool
    /// given only a name burns once. As a record, two pools with the same name and count compare
    /// equal.
    /// </summary>
    public record PricePool
    {
        public PricePool(string ExecuteToBurn, int BurnIterations = 1)
        {
            this.BurnIterations = BurnIterations;
            this.ExecuteToBurn = ExecuteToBurn;
        }

        public string ExecuteToBurn { get; set; }
        public int BurnIterations { get; set; }
    }

    public List<PricePool> PricePools { get; set; }

    /// <summary>
    /// The reward counterpart of PricePool. Iterations defaults to 1, and equal name and count also
    /// give equal records.
    /// </summary>
    public record RewardPool
    {
        public RewardPool(string ExecuteToReward, int Iterations = 1)
        {
            this.ExecuteToReward = ExecuteToReward;
            this.Iterations = Iterations;
        }

        public string ExecuteToReward { get; set; }
        public int Iterations { get; set; }
    }

    public List<RewardPool> RewardPools { get; set; }

    public ChangeBattlePassDataDto BattlePassData { get; set; }

    [JsonIgnore]
    public AccountTransaction Transaction { get; set; }
    [JsonIgnore]
    public List<Operation> Operations { get; set; }

    /// <summary>
    /// Flag requesting a VIP subscription grant. It is false unless set.
    /// </summary>
    public bool AddVipSubscription { get; set; }
    public List<ChangeWeaponDataDto> WeaponDataChanges { get; set; }
    public List<ChangeCharacterDataDto> CharacterDataChanges { get; set; }
    public string NftId { get; set; }
    public string StoreItemId { get; set; }
    public IAPTransaction? Receipt { get; set; }

    [JsonIgnore]
    public Operation ReceiptOperation { get; set; }
}


/// <summary>
/// Minimal pairing of a store item id with its optional receipt.
/// </summary>
public class StoreOperationStatsDto
{
    public string StoreItemId { get; set; }
    // null이면 B2B나 reward 연동으로 지급된 것임
    public IAPTransaction? Receipt { get; set; }
}

/// <summary>
/// Pairs an item id with a decimal multiplier and an integer-conversion flag. These are public
/// fields, not properties, and Newtonsoft.Json serializes public fields by default.
/// </summary>
public class ItemMultiplier
{
    public string ItemId;
    public decimal Multiplier;
    public bool NeedToConvertInteger; // 결과를 정수로 변환해야하는지 여부
    public ItemMultiplier(string itemId, decimal multiplier, bool needToConvertInteger)
    {
        ItemId = itemId;
        Multiplier = multiplier;
        NeedToConvertInteger = needToConvertInteger;
    }
}

// 상점 아이템 구매를 통해 변화하는 재화의 목록
public class BurnRewardDeltas
{
    /// <summary>
    /// Starts all four lists empty.
    /// </summary>
    public BurnRewardDeltas()
    {
        Items = new List<GameItemsDto>();
        Weapons = new List<GameWeaponDto>();
        Characters = new List<GameCharacterDto>();
        CharacterSkins = new List<GameCharacterSkinDto>();
    }

    /// <summary>
    /// Stores the given lists as passed. Null arguments stay null, unlike with the parameterless
    /// constructor.
    /// </summary>
    public BurnRewardDeltas(List<GameItemsDto> Items, List<GameWeaponDto> Weapons, List<GameCharacterDto> Characters, List<GameCharacterSkinDto> CharacterSkins)
    {
        this.Items = Items;
        this.Weapons = Weapons;
        this.Characters = Characters;
        this.CharacterSkins = CharacterSkins;
    }

    public List<GameItemsDto> Items { get; set; }
    public List<GameWeaponDto> Weapons { get; set; }
    public List<GameCharacterDto> Characters { get; set; }
    public List<GameCharacterSkinDto> CharacterSkins { get; set; }
}
