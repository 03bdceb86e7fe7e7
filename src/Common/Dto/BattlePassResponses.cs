/*
 * Battle pass payloads: collecting a tier, buying premium either by a numeric BuyType or by a
 * PassType string, converting an item, and skipping a tier. Every response returns the updated
 * BattlePassCloudData. Most pair it with InventoryChanges, while the skip response reports its
 * effect as a plain list of ItemAmount deltas.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class CollectBattlePassTierResponse : BaseResponse
{
    public BattlePassCloudData BattlePass { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class BuyBattlePassPremiumRequest
{
    public string EventID { get; set; }
    public int BuyType { get; set; }
    public Common.Dto.Store.PriceDto Price { get; set; }
}

/// <summary>
/// Same as BuyBattlePassPremiumRequest, except that the pass is named by a string instead of an int
/// BuyType.
/// </summary>
public class BuyBattlePassPremiumByTypeRequest
{
    public string EventID { get; set; }
    public string PassType { get; set; }
    public Common.Dto.Store.PriceDto Price { get; set; }
}

public class BuyBattlePassPremiumResponse : BaseResponse
{
    public BattlePassCloudData BattlePass { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

public class ConvertBattlePassItemResponse : BaseResponse
{
    public BattlePassCloudData BattlePassCloudData { get; set; }
    public InventoryChanges InventoryChanges { get; set; }
}

/// <summary>
/// Skipping names the event, the tier and the platform as strings.
/// </summary>
public class SkipBattlePassTierRequest
{
    public string EventID { get; set; }
    public string TierID { get; set; }
    public string Platform { get; set; }
}

public class SkipBattlePassTierResponse : BaseResponse
{
    public BattlePassCloudData BattlePass { get; set; }
    public List<ItemAmount> InventoryDelta { get; set; }
}
